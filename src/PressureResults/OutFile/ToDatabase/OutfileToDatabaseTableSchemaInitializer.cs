/*
 * Describes the relational layout used to store pressure simulation results as an in-memory object
 * graph: a schema name and version, and for each table its column types, primary key column and
 * foreign keys. A single method builds the whole description in one nested object initializer and
 * returns it. The class has no fields, so calls need no order and share no state. Tables, columns
 * and foreign keys are all held in sorted dictionaries keyed by name, so they are found by name
 * and enumerate in key order rather than in the order written.
 */
using Syrofen.DataIntegration.DataExchange.ToDatabase;
using System;
using System.Collections.Generic;

namespace Syrofen.DataIntegration.Water.PressureResults.OutFile.ToDatabase
{
	/// <summary>
	/// Builds the table layout for exporting simulation results. Uploads is the root table. Units
	/// and Elements each point to Uploads through UploadsKey, and ResultsTimesteps through
	/// Uploads_RelatedUploadKey. ElementsPoint and ElementsPipe point
	/// to Elements through ElementsKey. The junction, hydrant, reservoir, tank, pump, valve and
	/// isolation valve tables each point to ElementsPoint through ElementsPointKey. Each Results
	/// table points to its matching Elements sub-table and to ResultsTimesteps, so one results row
	/// holds one element's values at one timestep. Keep these chains intact when renaming a table
	/// or key column, because every reference here is by plain string name and nothing checks that
	/// a named table or column exists.
	/// </summary>
	class OutfileToDatabaseTableSchemaInitializer
	{
		/// <summary>
		/// The constructor does nothing and the class stores no state, so one instance can serve
		/// any number of InitializeSchema calls.
		/// </summary>
		public OutfileToDatabaseTableSchemaInitializer()
		{
		}

		/// <summary>
		/// Each call runs the full initializer below and so builds a fresh set of dictionaries and
		/// table objects. Changes a caller makes to a returned description are not seen by later
		/// calls. In every table listed here, the primary key is an Integer column named as the
		/// table name followed by Key, for example UploadsKey in Uploads. Every foreign key column
		/// is that same Integer key name of the table it references. The two exceptions are
		/// ResultsTimesteps, whose column is Uploads_RelatedUploadKey, and SchemaInfo, which has no
		/// foreign keys and no other table points to it.
		/// </summary>
		public DatabaseSchemaDescription InitializeSchema()
		{
#pragma warning disable format // @formatter:off
			DatabaseSchemaDescription databaseSchemaDescription = new DatabaseSchemaDescription()
			{
				SchemaName = "WaterGEMS",
				SchemaVersion = "2.0",
				Tables = new SortedDictionary<string, DatabaseSchemaTable>()
				{
					{ "SchemaInfo", new DatabaseSchemaTable()
						{
							ColumnDataTypes= new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "SchemaInfoKey", DatabaseSchemaDataType.Integer },
								{ "SchemaVersion", DatabaseSchemaDataType.Varachar },
							},
							PrimaryKeyColumnName = "SchemaInfoKey",
						}
					},

					{ "Uploads", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "UploadsKey", DatabaseSchemaDataType.Integer },
								{ "UploadLabel", DatabaseSchemaDataType.Varachar },
								{ "ScenarioLabel", DatabaseSchemaDataType.Varachar },
								{ "ScenarioStartDatetime", DatabaseSchemaDataType.Datetime },
								{ "ScenarioStopDatetime", DatabaseSchemaDataType.Datetime },
								{ "CalculationType", DatabaseSchemaDataType.Varachar },
								{ "CalculationStatus", DatabaseSchemaDataType.Varachar },
								{ "ResultsBalanced", DatabaseSchemaDataType.Bit },
								{ "FlowSupplied", DatabaseSchemaDataType.Float },
								{ "FlowDemanded", DatabaseSchemaDataType.Float },
								{ "FlowStored", DatabaseSchemaDataType.Float },
								{ "HydraulicTimestep", DatabaseSchemaDataType.Float },
								{ "ReportingTimestep", DatabaseSchemaDataType.Varachar },
								{ "FrictionMethod", DatabaseSchemaDataType.Varachar },
								{ "UploadStartDatetime", DatabaseSchemaDataType.Datetime },
								{ "UploadStopDatetime", DatabaseSchemaDataType.Datetime },
								{ "RowsInserted", DatabaseSchemaDataType.Integer },
								{ "RowsUpdated", DatabaseSchemaDataType.Integer },
								{ "RowsDeleted", DatabaseSchemaDataType.Integer },
								{ "Username", DatabaseSchemaDataType.Varachar },
								{ "SourceFile", DatabaseSchemaDataType.Varachar },
								{ "ScenarioNotes", DatabaseSchemaDataType.Varachar },
							},
							PrimaryKeyColumnName = "UploadsKey",
						}
					},

					{ "Units", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "UnitsKey", DatabaseSchemaDataType.Integer },
								{ "UploadsKey", DatabaseSchemaDataType.Integer },
								{ "TableName", DatabaseSchemaDataType.Varachar },
								{ "ColumnName", DatabaseSchemaDataType.Varachar },
								{ "Units", DatabaseSchemaDataType.Varachar },
							},
							PrimaryKeyColumnName = "UnitsKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "UploadsKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "UploadsKey",
										ReferenceTableName = "Uploads",
									}
								},
							},
						}
					},

					{ "Elements", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ElementsKey", DatabaseSchemaDataType.Integer },
								{ "UploadsKey", DatabaseSchemaDataType.Integer },
								{ "ElementID", DatabaseSchemaDataType.Guid },
								{ "ElementType", DatabaseSchemaDataType.Varachar },
								{ "Label", DatabaseSchemaDataType.Varachar },
								{ "IsActive", DatabaseSchemaDataType.Bit },
								{ "Zone", DatabaseSchemaDataType.Varachar },
								{ "GISIDs", DatabaseSchemaDataType.Varachar },
								{ "Notes", DatabaseSchemaDataType.Varachar },
							},
							PrimaryKeyColumnName = "ElementsKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "UploadsKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "UploadsKey",
										ReferenceTableName = "Uploads",
									}
								},
							},
						}
					},
					{ "ElementsPoint", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ElementsPointKey", DatabaseSchemaDataType.Integer },
								{ "ElementsKey", DatabaseSchemaDataType.Integer },
								{ "Elevation", DatabaseSchemaDataType.Float },
								{ "X", DatabaseSchemaDataType.Float },
								{ "Y", DatabaseSchemaDataType.Float },
								{ "Latitude", DatabaseSchemaDataType.Float },
								{ "Longitude", DatabaseSchemaDataType.Float }
							},
							PrimaryKeyColumnName = "ElementsPointKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsKey",
										ReferenceTableName = "Elements",
									}
								},
							},
						}
					},
					{ "ElementsJunction", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ElementsJunctionKey", DatabaseSchemaDataType.Integer },
								{ "ElementsPointKey", DatabaseSchemaDataType.Integer },
							},
							PrimaryKeyColumnName = "ElementsJunctionKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsPointKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsPointKey",
										ReferenceTableName = "ElementsPoint",
									}
								},
							},
						}
					},
					{ "ElementsHydrant", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ElementsHydrantKey", DatabaseSchemaDataType.Integer },
								{ "ElementsPointKey", DatabaseSchemaDataType.Integer }
							},
							PrimaryKeyColumnName = "ElementsHydrantKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsPointKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsPointKey",
										ReferenceTableName = "ElementsPoint",
									}
								},
							},
						}
					},
					{ "ElementsReservoir", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ElementsReservoirKey", DatabaseSchemaDataType.Integer },
								{ "ElementsPointKey", DatabaseSchemaDataType.Integer }
							},
							PrimaryKeyColumnName = "ElementsReservoirKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsPointKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsPointKey",
										ReferenceTableName = "ElementsPoint",
									}
								},
							},
						}
					},
					{ "ElementsTank", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ElementsTankKey", DatabaseSchemaDataType.Integer },
								{ "ElementsPointKey", DatabaseSchemaDataType.Integer },
								{ "BaseElevation", DatabaseSchemaDataType.Float },
								{ "MinElevation", DatabaseSchemaDataType.Float },
								{ "MaxElevation", DatabaseSchemaDataType.Float },
								{ "LowAlarmElevation", DatabaseSchemaDataType.Float },
								{ "HighAlarmElevation", DatabaseSchemaDataType.Float },
								{ "ActiveVolumeFull", DatabaseSchemaDataType.Float }
							},
							PrimaryKeyColumnName = "ElementsTankKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsPointKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsPointKey",
										ReferenceTableName = "ElementsPoint",
									}
								},
							},
						}
					},
					{ "ElementsPump", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ElementsPumpKey", DatabaseSchemaDataType.Integer },
								{ "ElementsPointKey", DatabaseSchemaDataType.Integer },
								{ "PumpStation", DatabaseSchemaDataType.Varachar },
								{ "DownstreamPipeID", DatabaseSchemaDataType.Guid },
								{ "IsVariableSpeed", DatabaseSchemaDataType.Bit }
							},
							PrimaryKeyColumnName = "ElementsPumpKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsPointKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsPointKey",
										ReferenceTableName = "ElementsPoint",
									}
								},
							},
						}
					},
					{ "ElementsValve", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ElementsValveKey", DatabaseSchemaDataType.Integer },
								{ "ElementsPointKey", DatabaseSchemaDataType.Integer },
								{ "Diameter", DatabaseSchemaDataType.Float },
							},
							PrimaryKeyColumnName = "ElementsValveKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsPointKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsPointKey",
										ReferenceTableName = "ElementsPoint",
									}
								},
							},
						}
					},
					{ "ElementsIsolationValve", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ElementsIsolationValveKey", DatabaseSchemaDataType.Integer },
								{ "ElementsPointKey", DatabaseSchemaDataType.Integer },
								{ "AssociatedPipeID", DatabaseSchemaDataType.Guid },
								{ "InitialSetting", DatabaseSchemaDataType.Varachar },
								{ "Diameter", DatabaseSchemaDataType.Float },
								{ "IsOperable", DatabaseSchemaDataType.Bit }
							},
							PrimaryKeyColumnName = "ElementsIsolationValveKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsPointKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsPointKey",
										ReferenceTableName = "ElementsPoint",
									}
								},
							},
						}
					},
					{ "ElementsPipe", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ElementsPipeKey", DatabaseSchemaDataType.Integer },
								{ "ElementsKey", DatabaseSchemaDataType.Integer },
								{ "Length", DatabaseSchemaDataType.Float },
								{ "Diameter", DatabaseSchemaDataType.Float },
								{ "Roughness", DatabaseSchemaDataType.Float },
								{ "MinorLossCoefficient", DatabaseSchemaDataType.Float },
								{ "StartNodeID", DatabaseSchemaDataType.Varachar },
								{ "StopNodeID", DatabaseSchemaDataType.Varachar },
							},
							PrimaryKeyColumnName = "ElementsPipeKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsKey",
										ReferenceTableName = "Elements",
									}
								},
							},
						}
					},

					{ "ResultsTimesteps", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ResultsTimestepsKey", DatabaseSchemaDataType.Integer },
								{ "Uploads_RelatedUploadKey", DatabaseSchemaDataType.Integer },
								{ "Timestep", DatabaseSchemaDataType.Datetime }
							},
							PrimaryKeyColumnName = "ResultsTimestepsKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "Uploads_RelatedUploadKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "Uploads_RelatedUploadKey",
										ReferenceTableName = "Uploads",
									}
								},
							},
						}
					},

					{ "ResultsJunction", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ResultsJunctionKey", DatabaseSchemaDataType.Integer },
								{ "ElementsJunctionKey", DatabaseSchemaDataType.Integer },
								{ "ResultsTimestepsKey", DatabaseSchemaDataType.Integer },
								{ "Pressure", DatabaseSchemaDataType.Float },
								{ "Demand", DatabaseSchemaDataType.Float },
								{ "HGL", DatabaseSchemaDataType.Float },
								{ "Age", DatabaseSchemaDataType.Float },
								{ "Constituent", DatabaseSchemaDataType.Float },
								{ "Trace", DatabaseSchemaDataType.Float },
							},
							PrimaryKeyColumnName = "ResultsJunctionKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsJunctionKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsJunctionKey",
										ReferenceTableName = "ElementsJunction",
									}
								},
								{ "ResultsTimestepsKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ResultsTimestepsKey",
										ReferenceTableName = "ResultsTimesteps",
									}
								},
							},
						}
					},

					{ "ResultsHydrant", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ResultsHydrantKey", DatabaseSchemaDataType.Integer },
								{ "ElementsHydrantKey", DatabaseSchemaDataType.Integer },
								{ "ResultsTimestepsKey", DatabaseSchemaDataType.Integer },
								{ "Pressure", DatabaseSchemaDataType.Float },
								{ "Demand", DatabaseSchemaDataType.Float },
								{ "HGL", DatabaseSchemaDataType.Float },
								{ "Age", DatabaseSchemaDataType.Float },
								{ "Constituent", DatabaseSchemaDataType.Float },
								{ "Trace", DatabaseSchemaDataType.Float },
							},
							PrimaryKeyColumnName = "ResultsHydrantKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsHydrantKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsHydrantKey",
										ReferenceTableName = "ElementsHydrant",
									}
								},
								{ "ResultsTimestepsKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ResultsTimestepsKey",
										ReferenceTableName = "ResultsTimesteps",
									}
								},
							},
						}
					},

					{ "ResultsReservoir", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ResultsReservoirKey", DatabaseSchemaDataType.Integer },
								{ "ElementsReservoirKey", DatabaseSchemaDataType.Integer },
								{ "ResultsTimestepsKey", DatabaseSchemaDataType.Integer },
								{ "FlowInNet", DatabaseSchemaDataType.Float },
								{ "HGL", DatabaseSchemaDataType.Float },
								{ "Age", DatabaseSchemaDataType.Float },
								{ "Constituent", DatabaseSchemaDataType.Float },
								{ "Trace", DatabaseSchemaDataType.Float },
							},
							PrimaryKeyColumnName = "ResultsReservoirKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsReservoirKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsReservoirKey",
										ReferenceTableName = "ElementsReservoir",
									}
								},
								{ "ResultsTimestepsKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ResultsTimestepsKey",
										ReferenceTableName = "ResultsTimesteps",
									}
								},
							},
						}
					},

					{ "ResultsTank", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ResultsTankKey", DatabaseSchemaDataType.Integer },
								{ "ElementsTankKey", DatabaseSchemaDataType.Integer },
								{ "ResultsTimestepsKey", DatabaseSchemaDataType.Integer },
								{ "Level", DatabaseSchemaDataType.Float },
								{ "PercentFull", DatabaseSchemaDataType.Float },
								{ "FlowInNet", DatabaseSchemaDataType.Float },
								{ "HGL", DatabaseSchemaDataType.Float },
								{ "Age", DatabaseSchemaDataType.Float },
								{ "Constituent", DatabaseSchemaDataType.Float },
								{ "Trace", DatabaseSchemaDataType.Float },
							},
							PrimaryKeyColumnName = "ResultsTankKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsTankKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsTankKey",
										ReferenceTableName = "ElementsTank",
									}
								},
								{ "ResultsTimestepsKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ResultsTimestepsKey",
										ReferenceTableName = "ResultsTimesteps",
									}
								},
							},
						}
					},
					{ "ResultsPump", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ResultsPumpKey", DatabaseSchemaDataType.Integer },
								{ "ElementsPumpKey", DatabaseSchemaDataType.Integer },
								{ "ResultsTimestepsKey", DatabaseSchemaDataType.Integer },
								{ "Flow", DatabaseSchemaDataType.Float },
								{ "PumpHead", DatabaseSchemaDataType.Float },
								{ "Status", DatabaseSchemaDataType.Varachar },
								{ "RelativeSpeed", DatabaseSchemaDataType.Float },
								{ "Age", DatabaseSchemaDataType.Float },
								{ "Constituent", DatabaseSchemaDataType.Float },
								{ "Trace", DatabaseSchemaDataType.Float },
							},
							PrimaryKeyColumnName = "ResultsPumpKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsPumpKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsPumpKey",
										ReferenceTableName = "ElementsPump",
									}
								},
								{ "ResultsTimestepsKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ResultsTimestepsKey",
										ReferenceTableName = "ResultsTimesteps",
									}
								},
							},
						}
					},
					{ "ResultsValve", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ResultsValveKey", DatabaseSchemaDataType.Integer },
								{ "ElementsValveKey", DatabaseSchemaDataType.Integer },
								{ "ResultsTimestepsKey", DatabaseSchemaDataType.Integer },
								{ "Flow", DatabaseSchemaDataType.Float },
								{ "Headloss", DatabaseSchemaDataType.Float },
								{ "Velocity", DatabaseSchemaDataType.Float },
								{ "Status", DatabaseSchemaDataType.Varachar },
								{ "Age", DatabaseSchemaDataType.Float },
								{ "Constituent", DatabaseSchemaDataType.Float },
								{ "Trace", DatabaseSchemaDataType.Float },
							},
							PrimaryKeyColumnName = "ResultsValveKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsValveKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsValveKey",
										ReferenceTableName = "ElementsValve",
									}
								},
								{ "ResultsTimestepsKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ResultsTimestepsKey",
										ReferenceTableName = "ResultsTimesteps",
									}
								},
							},
						}
					},

					{ "ResultsPipe", new DatabaseSchemaTable()
						{
							ColumnDataTypes = new SortedDictionary<string, DatabaseSchemaDataType>()
							{
								{ "ResultsPipeKey", DatabaseSchemaDataType.Integer },
								{ "ElementsPipeKey", DatabaseSchemaDataType.Integer },
								{ "ResultsTimestepsKey", DatabaseSchemaDataType.Integer },
								{ "Flow", DatabaseSchemaDataType.Float },
								{ "HeadlossGradient", DatabaseSchemaDataType.Float },
								{ "Velocity", DatabaseSchemaDataType.Float },
							},
							PrimaryKeyColumnName = "ResultsPipeKey",
							ForeignKeys = new SortedDictionary<string, DatabaseSchemaForeignKey>()
							{
								{ "ElementsPipeKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ElementsPipeKey",
										ReferenceTableName = "ElementsPipe",
									}
								},
								{ "ResultsTimestepsKey",
									new DatabaseSchemaForeignKey()
									{
										ColumnName = "ResultsTimestepsKey",
										ReferenceTableName = "ResultsTimesteps",
									}
								},
							},
						}
					},
				}
			};
#pragma warning restore format // @formatter:on

			// Hands the caller the only reference to the newly built graph. This instance keeps
			// nothing of it, so the caller owns the description from here on.
			return databaseSchemaDescription;
		}  // InitializeSchema()
	}
}
