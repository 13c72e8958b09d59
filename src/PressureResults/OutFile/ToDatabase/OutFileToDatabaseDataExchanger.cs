/*
 * Copies a water distribution model's element data and time-stepped hydraulic and water quality
 * results into a SQL Server database, and records each run as a row in an Uploads table.
 * BeforeDoDataExchange reads the command-line options, builds an in-memory DataSet that matches
 * the expected schema, and updates the database schema when that is allowed. WriteDatabaseResults
 * must run after it, because it relies on the schema, the data set and the precision flags set
 * there. The upload runs inside CommitOrRollbackTransaction. Time-invariant element tables are
 * written first and each records a map from model element id to generated database key; the point,
 * type-specific and results tables then use those maps as foreign keys. All database calls share
 * the Connection property, which is open only inside the using blocks that create it, so every
 * helper that touches the database must run within one of them.
 */
using Syrofen.DataIntegration.DataExchange.ToDatabase;
using Syrofen.DataIntegration.Water.ToDatabase;
using Syrofen.DataIntegration.Water.WrapperClasses;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects.Water;
using Syrofen.Support.Support;
using Syrofen.Support.Units;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;

namespace Syrofen.DataIntegration.Water.PressureResults.OutFile.ToDatabase
{
	using Support = Syrofen.Support;

	/// <summary>
	/// Exchanger for water distribution model results data from an out file to a database.
	/// </summary>
	class OutFileToDatabaseDataExchanger : ResultsFileToDatabaseDataExchangerBase
    {
        #region Delegates

        /// <summary>
        /// Signature of the work functions passed to CommitOrRollbackTransaction. Returning false
        /// signals failure; with rollbacks enabled, that keeps the transaction from being
        /// completed, so its writes are rolled back.
        /// </summary>
        private delegate Boolean DatabaseTransactionFunction();
        private delegate Double[] GetResultsForTime(Int32 timeInSeconds);

        #endregion
        #region Enums

        private enum PumpStatus
        {
            CannotDeliverFlow = 1,
            CannotDeliverHead = 2,
            Off = 3,
            On = 4
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="OutFileToDatabaseDataExchanger"/> class.
        /// </summary>
        public OutFileToDatabaseDataExchanger()
        {
        }

        #endregion
        #region Methods
        #region Protected Methods

        /// <summary>
		/// Performs necessary pre-processing and set up before data exchange begins (added since file base class).
		/// This method should be overridden by any derived class that requires it, while it should still call the base class method.
		/// </summary>
		/// <param name="dataExchangeContext"> The context for the current data exchange process. Callee is responsible for unboxing to expected type. </param>
		/// <returns> An indication whether or not pre-processing was successful. </returns>
		public override bool BeforeDoDataExchange(object dataExchangeContext)
        {
            // The base class runs its own pre-processing first. A false result stops setup before
            // any command-line argument is registered or any database work is done.
            if (!base.BeforeDoDataExchange(dataExchangeContext))
            {
                return false;
            }

            // The context must be the raw command-line argument array. Any other object type makes
            // this cast throw InvalidCastException.
            var commandLineArgs = (string[])dataExchangeContext;

            // Each argument is stored under a fixed dictionary key that the rest of this class
            // reads. Its text is looked up in the localized text resources, so changing a resource
            // changes the argument's text but not the lookups below.
            CommandLineArguments["SHOULD_CREATE_TABLES"] = new CommandLineArgument(
                TextManager.Current["hdi_CommandLineKey_CreateTables"],
                isRequired: true,
                defaultValue: false,
                args: commandLineArgs);

            // The upload label defaults to an empty string. WriteDatabaseResults also falls back
            // to empty when the argument is missing or invalid, so a label is never required for
            // an upload to proceed.
            CommandLineArguments["UPLOAD_LABEL"] = new CommandLineArgument(
                TextManager.Current["hdi_CommandLineKey_UploadLabel"],
                isRequired: true,
                defaultValue: string.Empty,
                args: commandLineArgs);

            CommandLineArguments["SHRINK_DATABASE"] = new CommandLineArgument(
                TextManager.Current["hdi_CommandLineKey_ShrinkDatabase"],
                isRequired: true,
                defaultValue: false,
                args: commandLineArgs);

            CommandLineArguments["DEBUG_MODE"] = new CommandLineArgument(
                TextManager.Current["hdi_CommandLineKey_DebugMode"],
                isRequired: true,
                defaultValue: false,
                args: commandLineArgs);

            // The projection defaults to an empty string. GetProjection treats that as no
            // reprojection, so the Latitude and Longitude columns of ElementsPoint are then not
            // filled.
            CommandLineArguments["PROJECTION"] = new CommandLineArgument(
                TextManager.Current["hdi_CommandLineKey_Projection"],
                isRequired: true,
                defaultValue: string.Empty,
                args: commandLineArgs);

			// Rollbacks default to on, so uploads run inside a TransactionScope unless the user
			// turns them off explicitly.
			CommandLineArguments["ENABLE_ROLLBACKS"] = new CommandLineArgument(
				TextManager.Current["hdi_CommandLineKey_EnableRollbacks"],
				isRequired: true,
				defaultValue: true,
				args: commandLineArgs);

            // The two precision flags choose the column type for schema entries that allow either
            // width; see DatabaseSchemaDataTypeToType for the mapping.
            CommandLineArguments["INTEGER_PRECISION"] = new CommandLineArgument(
				TextManager.Current["hdi_CommandLineKey_UseIntegerPrecision"],
				isRequired: true,
				defaultValue: false,
				args: commandLineArgs);

            CommandLineArguments["SINGLE_PRECISION"] = new CommandLineArgument(
				TextManager.Current["hdi_CommandLineKey_UseSinglePecision"],
				isRequired: true,
				defaultValue: false,
				args: commandLineArgs);

			// Checked only after every argument above is registered, so this single call covers
			// all required keys at once.
			if (MissingRequiredCommandKey())
            {
                return false;
            }

            // This flag only decides whether an incompatible schema may be updated automatically.
            // A database whose schema is already compatible is used as it is, whatever the flag
            // says.
            var dbModifyPrivilages = (bool)CommandLineArguments["SHOULD_CREATE_TABLES"].Value;

			// The precision flags must be set before InitializeDataSet and SetSchemaDetails below,
			// because both the DataTable column types and the schema details read them.
			EnableRollbacks = (bool)CommandLineArguments["ENABLE_ROLLBACKS"].Value;
            IntegerPrecision = (bool)CommandLineArguments["INTEGER_PRECISION"].Value;
            SinglePrecision = (bool)CommandLineArguments["SINGLE_PRECISION"].Value;

			// Intialize database schema information.
			SchemaDescription = new OutfileToDatabaseTableSchemaInitializer().InitializeSchema();
            // Built from SchemaDescription, so it must come after the schema is initialized. Every
            // later step takes its tables from this data set by name.
            InitializeDataSet();
            DatabaseHelper.SetExpectedSchemaDescription(SchemaDescription);
            DatabaseHelper.SetSchemaDetails("SchemaInfo", "SchemaVersion", IntegerPrecision, SinglePrecision);

			// Check whether the database schema matches the expected one.
			bool schemaIsCompatible;
			// A short-lived connection is enough for the compatibility check. It is disposed
			// before any schema update, which opens its own connection inside
			// CommitOrRollbackTransaction.
			using (Connection = new SqlConnection(DatabaseHelper.ConnectionStringBuilder.ConnectionString))
			{
				Connection.Open();
				schemaIsCompatible = DatabaseHelper.DatabaseSchemaIsCompatible(Connection);
			}

			// Update the database schema, if required.
			if (!schemaIsCompatible)
			{
				// With permission to modify tables, the schema is brought up to date in its own
				// transaction. If that transaction reports failure, the whole exchange stops here.
				if (dbModifyPrivilages)
				{
                    if (!CommitOrRollbackTransaction(Transaction_UpdateDatabaseSchema, "Update Database Schema"))
					{
						return false;
					}
				}
				else
				{
					// Without permission to modify the database the exchange cannot continue. A
					// warning is logged when a logger exists, and setup fails.
					if (Logger != null)
					{
						Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Warning, "Database does not match expected schema and automatic schema updating has not been enabled.");
					}
					return false;
				}
			}

			// Reached only when the schema was already compatible or was updated successfully.
			return true;
        }

		/// <summary>
		/// Writes the data contained in the database results object.
		/// </summary>
		protected override bool WriteDatabaseResults()
		{
			// Check the command line arguments.
			CommandLineArgument uploadLabelArg = CommandLineArguments["UPLOAD_LABEL"];
			// A missing or invalid label does not stop the upload; the Uploads row simply gets an
			// empty label.
			if (uploadLabelArg.IsMissing || uploadLabelArg.InvalidInput)
			{
				UploadLabel = string.Empty;
			}
			else
			{
				UploadLabel = (string)uploadLabelArg.Value;
			}

			// Get information about the current scenario.
			ActiveScenario = (IScenario)DomainDataSet.ScenarioManager.Element(DomainDataSet.ScenarioManager.ActiveScenarioID);
			CalcOptionsID = ActiveScenario.CalculationOptionsID("EpaNetEngine");
			IField calcTypeField = DomainDataSet.ScenarioManager.CalculationOptionsManager("EpaNetEngine").CalculationOptionsField("CalculationType");
			// CalculationType decides which water quality columns (Age, Constituent, Trace) the
			// results tables receive. It is also written to the Uploads row with its name cut
			// before the last "Type", so AgeType is stored as "Age"; a name without "Type" would
			// make that Substring throw.
			CalculationType = (EpaNetEngine_CalculationTypeEnum)calcTypeField.GetValue(CalcOptionsID);
			// Must run before the upload transaction, because ShouldStartUpload writes
			// ScenarioStartDateTime and ScenarioStopDateTime into the Uploads row.
			GetScenarioTimes();

			// Every element and result write happens in this one call. A false result means either
			// that another upload was in progress or that the work function failed; the upload
			// then stops without shrinking.
			if (!CommitOrRollbackTransaction(Transaction_Upload, "Model Upload"))
			{
				return false;
			}

			// Shrink the database if we have been asked to do that.
			using (Connection = new SqlConnection(DatabaseHelper.ConnectionStringBuilder.ConnectionString))
			{
				// The steps below run on a fresh connection outside the upload transaction, so
				// they act on data that the transaction has already committed.
				Connection.Open();
				// Shrinking is optional and happens before the Uploads row is closed.
				if ((bool)CommandLineArguments["SHRINK_DATABASE"].Value)
				{
					DatabaseHelper.ShrinkDatabase(Connection);
				}
				// Writes the stop time and row counts to this upload's row. Once
				// UploadStopDatetime is set, NumUploadsInProgress no longer counts the row, so
				// later uploads are not blocked by it.
				CompleteUpload();
			}

			return true;
		}

        /// <summary>
        /// Gets the time steps from the results reader. This is made virtual to allow the Pipeline extension to override it.
        /// </summary>
        protected override Int32[] GetTimeStepsFromReader()
		{
            // ResultsReader comes from the base class. Its array holds each time step as seconds
            // from the start time, and GetScenarioTimes, WriteTimesteps and AddTimeVariantRows all
            // add these seconds to the start time and index rows by position in this array.
            return ResultsReader.TimeSteps;
		}

        /// <summary>
        /// Gets the start date time in ticks from the results reader. This is made virtual to allow the Pipeline extension to override it.
        /// </summary>
        protected override Int64 GetStartDateTimeInTicks()
		{
            // Callers pass this value straight to the DateTime constructor, so it is read as
            // DateTime ticks in 100-nanosecond units.
            return ResultsReader.StartDateTime;
		}

		/// <summary>
		///  Gets a resource key string that identifies the localized log message that describes an invalid source
		///  results file path. Must be overridden to give an asset specific message.
		///  ORIGIN: Add to base class to implement file specific reporting.
		/// </summary>
		/// <returns> The resource key string. </returns>
		public override string SourceFileInvalidPathMessageKey
        {
            // Resource key for the log message about an invalid pressure output file path; the
            // base class reports with it.
            get { return "hdiw_LogMessage_PressureOutputFileInvalidPath"; }
        }

		/// <summary>
		///  Gets a resource key string that identifies the localized log message that describes a missing source
		///  results file path. Must be overridden to give an asset specific message.
		///  ORIGIN: Add to base class to implement file specific reporting.
		/// </summary>
		/// <returns> The resource key string. </returns>
		public override string SourceFileMissingPathMessageKey
        {
            get { return "hdiw_LogMessage_PressureOutputFileMissing"; }
        }

		/// <summary>
		/// Gets the title associated with this data exchanger.
		/// </summary>
		public override string DataExchangerTitle
		{
			// The title is localized text looked up at each access, not cached.
			get { return TextManager.Current["hdiw_OutFileToDatabaseDataExchangerTitle"]; }
		}

		/// <summary>
		/// Gets the version associated with this data exchanger.
		/// </summary>
		public override Version DataExchangerVersion
		{
			get { return new Version(1, 0, 0, 0); }
		}

		/// <summary>
		/// Gets the copyright associated with this data exchanger.
		/// </summary>
		public override string DataExchangerCopyright
		{
			get { return TextManager.Current["hdiw_OutFileToDatabaseDataExchangerCopyright"]; }
		}

		#endregion
		#region Private Helper Methods
		// Helper Methods

		/// <summary>
		/// Creates the empty output DataSet and builds the underlying table schemas.
		/// </summary>
		private void InitializeDataSet()
		{
			// A new DataSet replaces any earlier one, so each call starts with empty tables whose
			// names and columns match SchemaDescription exactly.
			OutputDataSet = new DataSet();

			// No primary keys or constraints are defined on these tables. LoadDataRow in
			// AddTimeVariantRows therefore always appends a new row instead of updating an
			// existing one.
			foreach (string tableName in SchemaDescription.Tables.Keys)
			{
				var table = new DataTable(tableName);
				foreach (string columnName in SchemaDescription.Tables[tableName].ColumnDataTypes.Keys)
				{
					// Column types come from the schema's data types through
					// DatabaseSchemaDataTypeToType, so the precision flags must already be set
					// when this runs.
					table.Columns.Add(columnName, DatabaseSchemaDataTypeToType(SchemaDescription.Tables[tableName].ColumnDataTypes[columnName]));
				}
				OutputDataSet.Tables.Add(table);
			}
		}

        private Type DatabaseSchemaDataTypeToType(DatabaseSchemaDataType dataType)
        {
            Type type;

            // Fixed database types map one-to-one to .NET types. The two combined types depend on
            // the precision flags read from the command line.
            switch (dataType)
            {
                case DatabaseSchemaDataType.BIT:
                    type = typeof(Boolean);
                    break;

                case DatabaseSchemaDataType.INT:
                    type = typeof(int);
                    break;

                case DatabaseSchemaDataType.BIGINT:
                    type = typeof(long);
                    break;

                case DatabaseSchemaDataType.REAL:
                    type = typeof(float);
                    break;

                case DatabaseSchemaDataType.FLOAT:
                    type = typeof(double);
                    break;

                case DatabaseSchemaDataType.DATETIME:
                    type = typeof(DateTime);
                    break;

                case DatabaseSchemaDataType.VARCHAR:
                    type = typeof(string);
                    break;

				case DatabaseSchemaDataType.INT_OR_BIGINT:
                    // With IntegerPrecision true, an INT_OR_BIGINT column becomes Int32, as for
                    // INT; with it false, the column becomes Int64, as for BIGINT.
                    if (IntegerPrecision)
                    {
						type = typeof(int);
					}
                    else
                    {
						type = typeof(long);
					}
                    break;

				case DatabaseSchemaDataType.REAL_OR_FLOAT:
                    // In the same way, SinglePrecision true gives a float column, as for REAL, and
                    // false gives a double column, as for FLOAT.
                    if (SinglePrecision)
                    {
						type = typeof(float);
                    }
                    else
                    {
						type = typeof(double);
					}
                    break;

				default:
					type = null;
					break;
            }

            return type;
        }

		/// <summary>
		/// Transaction function, in order to CommitOrRollbackTransaction (must have same delegate).
		/// </summary>
		private Boolean Transaction_UpdateDatabaseSchema()
		{
			// Uses the Connection opened by CommitOrRollbackTransaction, so it must only be
			// invoked through that method.
			return DatabaseHelper.UpdateDatabaseSchema(Connection);
		}

		/// <summary>
		/// Body of the upload transaction. Its steps depend on each other's order, and with
		/// rollbacks enabled any exception thrown by them leaves the scope uncompleted, which
		/// discards every write made here.
		/// </summary>
		private Boolean Transaction_Upload()
		{
            // Start the upload.
            UploadID = ShouldStartUpload();
            // A negative id means no upload may proceed. Nothing else is written, and the false
            // result is logged by CommitOrRollbackTransaction as a failed transaction.
            if (UploadID < 0)
            {
                return false;
            }

            // Write all the data to the output data set.
            WriteAllElements();
            // Order matters from here on. Elements were written first because this method and
            // WritePipeElements use ElementTableIdentities as foreign keys. The junction, hydrant,
            // reservoir, tank, pump, valve and isolation valve tables then reference the
            // ElementsPoint keys in PointTableIdentities.
            WritePointElements();
            WriteJunctionElements();
            WriteHydrantElements();
            WriteReservoirElements();
            WriteTankElements();
            WritePumpElements();
            WriteValveElements();
            WriteIsolationValveElements();
            WritePipeElements();
            // Time steps are written before any results table so that TimestepTableIdentities is
            // filled. Each results row references both its element's type-specific key and its
            // time step key.
            WriteTimesteps();
            WriteJunctionResults();
            WriteHydrantResults();
            WriteReservoirResults();
            WriteTankResults();
            WritePumpResults();
            WriteValveResults();
            WritePipeResults();

            // Write any remaining rows to the database.
            DataTable unitsTable = OutputDataSet.Tables["Units"];
            // The Units rows added in ShouldStartUpload are inserted only here, after every
            // element and result table.
            DatabaseHelper.InsertRows(unitsTable, Connection);

            return true;
        }

        /// <summary>
		/// Inserts a new row into the Uploads table to indicate that the results are currently being written.
		/// Returns the identity key value of the Uploads record representing the upload in progress, or -1 if we
		/// are unable to write data to the database (e.g. because uploads are already in progress).
		/// </summary>
		/// <returns></returns>
		private Int64 ShouldStartUpload()
		{
			// Debug mode skips both in-progress checks, so the upload proceeds even while other
			// Uploads rows still have no stop time.
			Boolean shouldForceDebug = (Boolean)CommandLineArguments["DEBUG_MODE"].Value;
			DataTable uploadsTable = OutputDataSet.Tables["Uploads"];
			// The first check runs before this upload's own row exists, so any open upload (one
			// whose UploadStopDatetime is still null) blocks it.
			if (!shouldForceDebug && NumUploadsInProgress(uploadsTable) > 0)
			{
				if (Logger != null)
				{
					Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Error, TextManager.Current["hdi_LogMessage_AnotherUploadInProgress"]);
				}
				return -1;
			}

			// The new row carries scenario and environment details. Stop time and row counts stay
			// empty here and are filled by CompleteUpload.
			var uploadRow = uploadsTable.NewRow();
			uploadRow["UploadLabel"] = UploadLabel;
			uploadRow["ScenarioLabel"] = ScenarioLabel;
			uploadRow["ScenarioStartDatetime"] = ScenarioStartDateTime;
			uploadRow["ScenarioStopDatetime"] = ScenarioStopDateTime;
			// Local time is used for the start, which matches the DateTime.Now stop time that
			// CompleteUpload writes.
			uploadRow["UploadStartDatetime"] = DateTime.Now;
			uploadRow["Username"] = Environment.UserName;
			uploadRow["SourceFile"] = OriginalWtgFilepath.ToString();
			ICalculationOptionsManager calcOptionsManager = DomainDataSet.ScenarioManager.CalculationOptionsManager("EpaNetEngine");
			IScenarioManager scenarioManager = DomainDataSet.ScenarioManager;

			// Scenario Options
			uploadRow["CalculationType"] = CalculationType.ToString().Substring(0, CalculationType.ToString().LastIndexOf("Type"));
			uploadRow["ReportingTimestep"] = ((EpaNetEngine_OverrideReportingTimeStepEnum)calcOptionsManager.CalculationOptionsField("OverrideReportingTimeStep").GetValue(CalcOptionsID)).ToString();
			// Before the value is read, the field's working unit index is set to that of the
			// display unit for its numeric formatter. The Units row for HydraulicTimestep added
			// below records the same display unit.
			IUnitizedField hydTimeStepField = (IUnitizedField)calcOptionsManager.CalculationOptionsField("EpsType_HydraulicTimeStep");
			hydTimeStepField.WorkingUnitIndex = UnitConversionManager.Current.UnitIndexFor(PresentationUnits.GetDisplayUnitFor(((IDomainField)hydTimeStepField).FieldType.NumericFormatterName));
			uploadRow["HydraulicTimestep"] = (double)((IField)hydTimeStepField).GetValue(CalcOptionsID);
			uploadRow["ScenarioNotes"] = ((IModelingElement)ActiveScenario).Notes;

			// Solution options
			Int32 calcStatusEnum = (Int32)scenarioManager.ResultField("EpaSummaryStatus").GetValue(((IModelingElement)ActiveScenario).Id);
			// The summary status is read as an integer. Values 0, 1 and 2 become text, and any
			// other value leaves CalculationStatus unset on the row.
			switch (calcStatusEnum)
			{
				case 0:
					uploadRow["CalculationStatus"] = "Success";
					break;
				case 1:
					uploadRow["CalculationStatus"] = "Warnings Generated";
					break;
				case 2:
					uploadRow["CalculationStatus"] = "Errors Generated";
					break;
			}
			// ResultsBalanced comes straight from the scenario summary; the Boolean cast throws if
			// the stored value is not a Boolean.
			uploadRow["ResultsBalanced"] = (Boolean)scenarioManager.ResultField("HmiScenarioResultRecord_SummaryIsBalanced").GetValue(((IModelingElement)ActiveScenario).Id);

			// Each of the three flow summaries follows the same pattern as the hydraulic time
			// step: the working unit is set to the display unit before the value is read, and a
			// matching Units row is added further down.
			IUnitizedField flSuppliedField = (IUnitizedField)scenarioManager.ResultField("HmiScenarioResultRecord_SummaryFlowSupplied");
			flSuppliedField.WorkingUnitIndex = UnitConversionManager.Current.UnitIndexFor(PresentationUnits.GetDisplayUnitFor(((IDomainField)flSuppliedField).FieldType.NumericFormatterName));
			uploadRow["FlowSupplied"] = (double)((IField)flSuppliedField).GetValue(((IModelingElement)ActiveScenario).Id);

			IUnitizedField flDemandedField = (IUnitizedField)scenarioManager.ResultField("HmiScenarioResultRecord_SummaryFlowDemanded");
			flDemandedField.WorkingUnitIndex = UnitConversionManager.Current.UnitIndexFor(PresentationUnits.GetDisplayUnitFor(((IDomainField)flDemandedField).FieldType.NumericFormatterName));
			uploadRow["FlowDemanded"] = (double)((IField)flDemandedField).GetValue(((IModelingElement)ActiveScenario).Id);

			IUnitizedField flStoredField = (IUnitizedField)scenarioManager.ResultField("HmiScenarioResultRecord_SummaryFlowStored");
			flStoredField.WorkingUnitIndex = UnitConversionManager.Current.UnitIndexFor(PresentationUnits.GetDisplayUnitFor(((IDomainField)flStoredField).FieldType.NumericFormatterName));
			uploadRow["FlowStored"] = (double)((IField)flStoredField).GetValue(((IModelingElement)ActiveScenario).Id);
			// The row must be in the table before InsertRows, which writes the rows held by the
			// table.
			uploadsTable.Rows.Add(uploadRow);

			// Insert all the upload records into the database and all the units.
			var uploadIds = DatabaseHelper.InsertRows(uploadsTable, Connection);
			// The first generated key is taken as this upload's key, so the Uploads table in the
			// data set must contain only the row just added.
			Int64 newUploadId = uploadIds[0];

			// Four Units rows tie this upload's key, the Uploads table name and a column name to
			// the display unit text, one for each unitized column. They stay in the data set until
			// Transaction_Upload inserts the Units table.
			DataTable unitsTable = OutputDataSet.Tables["Units"];
			var units = unitsTable.NewRow();
			units["UploadsKey"] = newUploadId;
			units["TableName"] = uploadsTable.TableName;
			units["ColumnName"] = "FlowSupplied";
			units["Units"] = PresentationUnits.GetDisplayUnitFor(((IDomainField)flSuppliedField).FieldType.NumericFormatterName).ToString();
			unitsTable.Rows.Add(units);
			units = unitsTable.NewRow();
			units["UploadsKey"] = newUploadId;
			units["TableName"] = uploadsTable.TableName;
			units["ColumnName"] = "FlowDemanded";
			units["Units"] = PresentationUnits.GetDisplayUnitFor(((IDomainField)flDemandedField).FieldType.NumericFormatterName).ToString();
			unitsTable.Rows.Add(units);
			units = unitsTable.NewRow();
			units["UploadsKey"] = newUploadId;
			units["TableName"] = uploadsTable.TableName;
			units["ColumnName"] = "FlowStored";
			units["Units"] = PresentationUnits.GetDisplayUnitFor(((IDomainField)flStoredField).FieldType.NumericFormatterName).ToString();
			unitsTable.Rows.Add(units);
			units = unitsTable.NewRow();
			units["UploadsKey"] = newUploadId;
			units["TableName"] = uploadsTable.TableName;
			units["ColumnName"] = "HydraulicTimestep";
			units["Units"] = PresentationUnits.GetDisplayUnitFor(((IDomainField)hydTimeStepField).FieldType.NumericFormatterName).ToString();
			unitsTable.Rows.Add(units);

			// This second check runs after this upload's own row has been inserted. A count above
			// 1 means another upload started between the first check and the insert, so this one
			// closes its own row and backs out with -1.
			if (!shouldForceDebug && NumUploadsInProgress(uploadsTable) > 1)
			{
				if (Logger != null)
				{
					Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Error, TextManager.Current["hdi_LogMessage_AnotherUploadInProgress"]);
				}
				// CompleteUpload finds the row through UploadID, so the property must be set
				// before the call. With rollbacks enabled, the false result later rolls back both
				// the inserted row and this update.
				UploadID = newUploadId;
				CompleteUpload();
				return -1;
			}

			return newUploadId;
		}

        /// <summary>
        /// Gets the start and stop date and time from the first and last time steps.
        /// </summary>
        private void GetScenarioTimes()
        {
            // Start and stop are derived from the reader. For a start of midnight and time steps
            // {0, 3600, 7200}, the stop time is 02:00. An empty time step array gives the index
            // -1, which throws.
            Int64 startDateTimeTicks = GetStartDateTimeInTicks();
             Int32[] timeSteps = GetTimeStepsFromReader();

            ScenarioStartDateTime = new DateTime(startDateTimeTicks);
            ScenarioStopDateTime = new DateTime(startDateTimeTicks).AddSeconds(timeSteps[timeSteps.Length - 1]);
        }

        /// <summary>
        /// Updates the Uploads record.
        /// </summary>
        private void CompleteUpload()
        {
            // Update our record of how many rows were inserted/updated/deleted.
            DataRow newUploadRow = OutputDataSet.Tables["Uploads"].Clone().DefaultView.ToTable(false,
                                                                                               "UploadStopDatetime",
                                                                                               "RowsInserted",
                                                                                               "RowsUpdated",
                                                                                               "RowsDeleted").NewRow();
            // The row comes from an empty clone of Uploads narrowed to four columns, so UpdateRows
            // receives only the stop time and the three counters to set.
            newUploadRow["UploadStopDatetime"] = DateTime.Now;
            newUploadRow["RowsInserted"] = DatabaseHelper.NumRowsInserted;
            newUploadRow["RowsUpdated"] = DatabaseHelper.NumRowsUpdated;
            newUploadRow["RowsDeleted"] = DatabaseHelper.NumRowsDeleted;

            // The filter matches only the current upload's key, so UploadID must already hold the
            // value assigned after ShouldStartUpload.
            var filter = new DatabaseQueryFilter("UploadsKey", "=", UploadID.ToString(), "AND");
            DatabaseQueryFilter[] queryFilters = { filter };
            DatabaseHelper.UpdateRows("Uploads", newUploadRow, queryFilters, Connection);
        }

        /// <summary>
        /// Returns the number of uploads that are in progress (i.e. began but did not complete).
        /// </summary>
        private Int32 NumUploadsInProgress(DataTable uploadsTable)
        {
            // An upload counts as in progress while its UploadStopDatetime is null; this filter
            // expresses that test.
            var filter = new DatabaseQueryFilter("UploadStopDatetime", "IS", "NULL", "AND");
            DatabaseQueryFilter[] filters = { filter };
            // An empty clone gives SelectRowsWhere the Uploads column layout without carrying over
            // rows already in the data set, so locally added rows are not counted twice.
            DataTable existingUploadsInProgress = uploadsTable.Clone();
            existingUploadsInProgress = DatabaseHelper.SelectRowsWhere(existingUploadsInProgress, filters, Connection);
            return existingUploadsInProgress.Rows.Count;
        }

        /// <summary>
        /// Writes all the elements to the database.
        /// </summary>
        private void WriteAllElements()
        {
            // Each element of every listed type gets one row in Elements. Pipes are listed here
            // but not in WritePointElements, which is why WritePipeElements references Elements
            // directly.
            DataTable elementsTable = OutputDataSet.Tables["Elements"];

            var elementTypes = new List<DomainElementType>(new[]
                {
                    DomainElementType.JUNCTION_NODE,
                    DomainElementType.HYDRANT,
                    DomainElementType.TANK,
                    DomainElementType.RESERVOIR,
                    DomainElementType.PRV,
                    DomainElementType.FCV,
                    DomainElementType.TCV,
                    DomainElementType.PBV,
                    DomainElementType.PSV,
                    DomainElementType.GPV,
                    DomainElementType.PUMPIMPELLERTYPE1,
                    DomainElementType.PUMPTYPE1,
                    DomainElementType.ISOLATION_VALVE,
                    DomainElementType.PIPE
                });

            // Zone labels keyed by zone id. They are used below to replace each element's zone id
            // with its label.
            IDictionary zoneManagerIds = DomainDataSet.SupportElementManager((Int32)DomainElementType.ZONE).ModelingElementField("Label").GetValues();

            foreach (var elementType in elementTypes)
            {
                IDomainElementType domainElementType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)elementType);
                HmIDCollection domainElementIds = GetElementIDCollection(domainElementType);
                // Every row of this element type gets the current upload key and the type's label
                // as constant column values.
                var uploadConstant = new Dictionary<string, object>
                {
                    {"UploadsKey", UploadID},
                    {"ElementType", domainElementType.Label}
                };

                var valueFields = new Dictionary<string, IDictionary>();

                // An identity map from each id to itself lets the model id reach the ElementID
                // column through the same per-column lookup as the other fields.
                IDictionary domainElementIdsDict = new Dictionary<int, int>();
                foreach (int id in domainElementIds)
                {
                    domainElementIdsDict[id] = id;
                }
                valueFields.Add("ElementID", domainElementIdsDict);

                valueFields.Add("Label", new SourceFieldManager(DomainDataSet, domainElementType, domainElementIds, false, false,
                                                                "Label", string.Empty, false, -1, "", "", null).GetFieldValues());
                valueFields.Add("Notes", new SourceFieldManager(DomainDataSet, domainElementType, domainElementIds, false, false,
                                                                "Notes", string.Empty, false, -1, "", "", null).GetFieldValues());
                valueFields.Add("GISIDs", new SourceFieldManager(DomainDataSet, domainElementType, domainElementIds, false, false,
                                                                 "GISIDs", string.Empty, false, -1, "", "", null).GetFieldValues());

                valueFields.Add("IsActive",
                                new SourceFieldManager(DomainDataSet, domainElementType, domainElementIds, false, false,
                                                       "HMIActiveTopologyIsActive", "HMIActiveTopology", false, -1, "", "", null).GetFieldValues());

                // The Zone column needs special handling because the out database schema requires only zone labels as
                // strings, while the message schema stores the zone ids as integers.
                IDictionary zoneValues = new SourceFieldManager(DomainDataSet, domainElementType, domainElementIds, false, false,
                                                                "Physical_Zone", "Physical", false, -1, "", "", null).GetFieldValues();
                // Zone ids are replaced with labels in place. An element without a zone keeps
                // null, which AddTimeInvariantRows skips, so its Zone column stays DBNull.
                foreach (int elementId in domainElementIds)
                {
                    if (zoneValues[elementId] == null)
                    {
                        zoneValues[elementId] = null;
                    }
                    else
                    {
                        zoneValues[elementId] = zoneManagerIds[zoneValues[elementId]];
                    }
                }
                valueFields.Add("Zone", zoneValues);

                // The returned map keeps growing across element types, so after the loop it holds
                // the Elements key of every element of all listed types. No reference table is
                // passed because Elements is the root table that others point to.
                ElementTableIdentities = ProcessTimeInvariantTable(elementsTable,
                                                                   domainElementIds,
                                                                   ElementTableIdentities,
                                                                   null,
                                                                   null,
                                                                   domainElementType,
                                                                   valueFields,
                                                                   uploadConstant);
            }
        }

        /// <summary>
        /// Destructively uploads and clears a given table (inserts all rows and removes all rows from the table).
        /// Returns the ids that were generated by the database.
        /// </summary>
        private Int64[] UploadAndClearTable(DataTable table)
        {
            var newIDs = DatabaseHelper.InsertRows(table, Connection);
            table.Clear();

            return newIDs;
        }

        /// <summary>
        /// Writes all the elements with coordinates to the database.
        /// </summary>
        private void WritePointElements()
        {
            DataTable pointsTable = OutputDataSet.Tables["ElementsPoint"];

			// Get the projection information to reproject all the points.
			var elementTypes = new List<DomainElementType>(new[]
                {
                    DomainElementType.JUNCTION_NODE,
                    DomainElementType.HYDRANT,
                    DomainElementType.TANK,
                    DomainElementType.RESERVOIR,
                    DomainElementType.PRV,
                    DomainElementType.FCV,
                    DomainElementType.TCV,
                    DomainElementType.PBV,
                    DomainElementType.PSV,
                    DomainElementType.GPV,
                    DomainElementType.PUMPIMPELLERTYPE1,
                    DomainElementType.PUMPTYPE1,
                    DomainElementType.ISOLATION_VALVE
                });
			// Resolved once for all element types. Without a projection only X, Y and Elevation
			// are written.
			bool hasProjection = GetProjection(out var fromProjectionInfo, out var toProjectionInfo);

            foreach (var elementType in elementTypes)
            {
                var domainElementType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)elementType);
                var domainElementIds = GetElementIDCollection(domainElementType);
                var valueFields = new Dictionary<string, IDictionary>();

                // Get X and Y coordinates and project them, if there is a projection.
                IDictionary nodeXValues = new SourceFieldManager(
                    DomainDataSet,
                    domainElementType,
                    domainElementIds,
                    isResultField: false,
                    unitized: true,
                    fieldName: "HMIGeometryXCoordinate",
                    fieldCategoryName: "HmiDataSetGeometry",
                    wantsUploadProcessing: true,
                    uploadID: UploadID,
					targetTableName: pointsTable.TableName,
					targetColumn: "X",
					outputDataSet: OutputDataSet
                ).GetFieldValues();
                IDictionary nodeYValues = new SourceFieldManager(
                    DomainDataSet,
                    domainElementType,
                    domainElementIds,
                    isResultField: false,
                    unitized: true,
                    fieldName: "HMIGeometryYCoordinate",
                    fieldCategoryName: "HmiDataSetGeometry",
					wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: pointsTable.TableName,
					targetColumn: "Y",
					outputDataSet: OutputDataSet
				).GetFieldValues();

                // X and Y are stored as read from the model fields, whether or not a projection
                // exists.
                valueFields.Add("X", nodeXValues);
                valueFields.Add("Y", nodeYValues);

                // Latitude and Longitude columns are added only when a projection was parsed;
                // otherwise they stay DBNull for every point.
                if (hasProjection)
                {
                    IDictionary latitudeValues = new Dictionary<int, double>();
                    IDictionary longitudeValues = new Dictionary<int, double>();

                    // Each point is reprojected on its own from a two-value array. ReprojectPoints
                    // changes the array in place, so afterwards index 0 holds longitude and index
                    // 1 latitude in WGS 1984. A null X or Y makes the double unboxing throw.
                    foreach (int id in domainElementIds)
                    {
                        double[] coords = { (double)nodeXValues[id], (double)nodeYValues[id] };
                        DotSpatial.Projections.Reproject.ReprojectPoints(coords, null, fromProjectionInfo, toProjectionInfo, 0, 1);
                        latitudeValues[id] = coords[1];
                        longitudeValues[id] = coords[0];
                    }

                    valueFields.Add("Latitude", latitudeValues);
                    valueFields.Add("Longitude", longitudeValues);
                }

                valueFields.Add("Elevation", new SourceFieldManager(
                    DomainDataSet,
                    domainElementType,
                    domainElementIds,
                    isResultField: false,
                    unitized: true,
                    fieldName: "Physical_NodeElevation",
                    fieldCategoryName: "Physical",
					wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: pointsTable.TableName,
					targetColumn: "Elevation",
					outputDataSet: OutputDataSet
				).GetFieldValues());

                // Each point row references its Elements row through ElementTableIdentities, so
                // WriteAllElements must have covered every id here; an id missing from that map
                // makes AddTimeInvariantRows throw.
                PointTableIdentities = ProcessTimeInvariantTable(pointsTable,
                                                                 domainElementIds,
                                                                 PointTableIdentities,
                                                                 "Elements",
                                                                 ElementTableIdentities,
                                                                 domainElementType,
                                                                 valueFields);
            }
        }

		/// <summary>
		/// Retrieves projection information associated with the user input, if not empty.
		/// Returns how to project coordinates to the next table.
		/// </summary>
		/// <param name="fromProjectionInfo"></param>
		/// <param name="toProjectionInfo"></param>
		/// <returns></returns>
		private bool GetProjection(out DotSpatial.Projections.ProjectionInfo fromProjectionInfo, out DotSpatial.Projections.ProjectionInfo toProjectionInfo)
		{
			// Starts false and becomes true only after one of the two parse attempts succeeds.
			bool hasProjection = false;
			string projString = (string)CommandLineArguments["PROJECTION"].Value;

            fromProjectionInfo = new DotSpatial.Projections.ProjectionInfo();
            // The target is always geographic WGS 1984, so reprojected values are longitude and
            // latitude in degrees.
            toProjectionInfo = DotSpatial.Projections.KnownCoordinateSystems.Geographic.World.WGS1984;

			// An empty string means no projection was given: nothing is parsed and no warning is
			// logged.
			if (projString != string.Empty)
			{
				try
				{
					// The text is first read as an authority code: for "AUTH:1234" the authority
					// is "AUTH" and the code 1234. Text with no colon makes Substring throw, and
					// so does a non-numeric code in int.Parse; both fall through to the Proj4
					// attempt.
					string authority = projString.Substring(0, projString.IndexOf(":"));
					int code = int.Parse(projString.Substring(projString.IndexOf(":") + 1));
                    fromProjectionInfo = DotSpatial.Projections.ProjectionInfo.FromAuthorityCode(authority, code);
					hasProjection = true;
				}
				catch
				{
					try
					{
                        // Any exception from the authority form leads to this second try, which
                        // reads the whole text as a Proj4 definition string.
                        fromProjectionInfo = DotSpatial.Projections.ProjectionInfo.FromProj4String(projString);
						hasProjection = true;
					}
					catch
					{
						// If neither form parses, a warning with the projection text is logged and
						// the upload continues without Latitude and Longitude.
						if (Logger != null)
						{
							Logger.WriteMessage(
								Support.OOP.Logging.OutputLevel.Warning,
								TextManager.Current["hdi_LogMessage_InvalidProjection", projString]
							);
						}
					}
				}
			}

			return hasProjection;
		}

		/// <summary>
		/// Returns the element ID collection for a given element type.
		/// </summary>
		private HmIDCollection GetElementIDCollection(IDomainElementType domainElementType)
        {
            // Returns the ids of every element of the given type in the model; the element and
            // result writers all iterate this collection.
            return DomainDataSet.DomainElementManager(domainElementType.Id).ElementIDs();
        }

        /// <summary>
        /// Writes the Junction elements to the database.
        /// </summary>
        private void WriteJunctionElements()
        {
            // This element type is not time variant. Just write the fields that make it unique.
            DataTable junctionsTable = OutputDataSet.Tables["ElementsJunction"];
            // Junction rows need no extra columns. The only value written is the ElementsPoint
            // key, which AddTimeInvariantRows takes from PointTableIdentities.
            IDomainElementType junctionDomainType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)DomainElementType.JUNCTION_NODE);
            HmIDCollection junctionDomainIds = GetElementIDCollection(junctionDomainType);

            JunctionTableIdentities = ProcessTimeInvariantTable(junctionsTable,
                                                                junctionDomainIds,
                                                                JunctionTableIdentities,
                                                                "ElementsPoint",
                                                                PointTableIdentities,
                                                                junctionDomainType);
        }


        /// <summary>
        /// Writes the Hydrant elements to the database.
        /// </summary>
        private void WriteHydrantElements()
        {
            // This element type is not time variant. Just write the fields that make it unique.
            DataTable hydrantsTable = OutputDataSet.Tables["ElementsHydrant"];
            // Hydrants follow the same pattern as junctions: one row per hydrant holding only its
            // ElementsPoint key.
            IDomainElementType hydrantDomainType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)DomainElementType.HYDRANT);
            HmIDCollection hydrantDomainIds = GetElementIDCollection(hydrantDomainType);

            HydrantTableIdentities = ProcessTimeInvariantTable(hydrantsTable,
                                                               hydrantDomainIds,
                                                               HydrantTableIdentities,
                                                               "ElementsPoint",
                                                               PointTableIdentities,
                                                               hydrantDomainType);
        }

        /// <summary>
        /// Writes the Reservoir elements to the database.
        /// </summary>
        private void WriteReservoirElements()
        {
            // This element type is not time variant. Just write the fields that make it unique.
            DataTable reservoirsTable = OutputDataSet.Tables["ElementsReservoir"];
            // Reservoirs follow the same pattern: each row holds only its ElementsPoint key.
            IDomainElementType reservoirDomainType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)DomainElementType.RESERVOIR);
            HmIDCollection reservoirDomainIds = GetElementIDCollection(reservoirDomainType);

            ReservoirTableIdentities = ProcessTimeInvariantTable(reservoirsTable,
                                                                 reservoirDomainIds,
                                                                 ReservoirTableIdentities,
                                                                 "ElementsPoint",
                                                                 PointTableIdentities,
                                                                 reservoirDomainType);
        }

        /// <summary>
        /// Writes the Tank elements to the database.
        /// </summary>
        private void WriteTankElements()
        {
            // Tank rows hold physical and capacity columns; min, max and alarm columns pick
            // between elevation and level sources per tank below.
            DataTable tankElementsTable = OutputDataSet.Tables["ElementsTank"];
            IDomainElementType tankDomainType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)DomainElementType.TANK);
            HmIDCollection tankDomainIds = GetElementIDCollection(tankDomainType);
            var valueFields = new Dictionary<string, IDictionary>();

            // BaseElevation is input data, while ActiveVolumeFull is read from calculated results;
            // both go through upload processing for their target columns.
            valueFields.Add("BaseElevation", new SourceFieldManager(
                DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: false,
                unitized: true,
                fieldName: "Physical_TankBaseElevation",
                fieldCategoryName: "Physical",
				wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: tankElementsTable.TableName,
				targetColumn: "BaseElevation",
				outputDataSet: OutputDataSet
			).GetFieldValues());
            valueFields.Add("ActiveVolumeFull", new SourceFieldManager(
                DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoConventionalTankResults_CalculatedActiveTankVolume",
                fieldCategoryName: "IdahoConventionalTankResults",
				wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: tankElementsTable.TableName,
				targetColumn: "ActiveVolumeFull",
				outputDataSet: OutputDataSet
			).GetFieldValues());

            // We will grab separate min/max levels/elevations, and insert them into one column.
            // Default is to fill in the "superset" range.
            IDictionary operatingRangOption = new SourceFieldManager(
                DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: false,
                unitized: false,
                fieldName: "OperatingRangeType",
                fieldCategoryName: "Physical",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues();
            // The alarm flags decide below whether each alarm column is written for a tank at all.
            IDictionary lowAlarmUsed = new SourceFieldManager(
                DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: false,
                unitized: false,
                fieldName: "Physical_UseLowAlarm",
                fieldCategoryName: "Physical",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues();
            IDictionary highAlarmUsed = new SourceFieldManager(
                DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: false,
                unitized: false,
                fieldName: "Physical_UseHighAlarm",
                fieldCategoryName: "Physical",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues();

            IDictionary minValues = new SourceFieldManager(
                DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: false,
                unitized: true,
                fieldName: "Physical_TankMinimumElevation",
                fieldCategoryName: "Physical",
				wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: tankElementsTable.TableName,
				targetColumn: "MinElevation",
				outputDataSet: OutputDataSet
			).GetFieldValues();
            IDictionary minLevelValues = new SourceFieldManager(
                DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: false,
                unitized: true,
                fieldName: "Physical_TankMinimumLevel",
                fieldCategoryName: "Physical",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues();
            // When a tank's OperatingRangeType is HGL, MinElevation takes the value of the minimum
            // level field instead of the minimum elevation field; other tanks keep the elevation
            // value.
            foreach (int tankID in tankDomainIds)
            {
                if ((OperatingRangeTypeEnum)operatingRangOption[tankID] == OperatingRangeTypeEnum.HGL)
                {
                    minValues[tankID] = minLevelValues[tankID];
                }
            }
            valueFields.Add("MinElevation", minValues);

            IDictionary maxValues = new SourceFieldManager(
                DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: false,
                unitized: true,
                fieldName: "Physical_TankMaximumElevation",
                fieldCategoryName: "Physical",
				wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: tankElementsTable.TableName,
				targetColumn: "MaxElevation",
				outputDataSet: OutputDataSet
			).GetFieldValues();
            IDictionary maxLevelValues = new SourceFieldManager(
                DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: false,
                unitized: true,
                fieldName: "Physical_TankMaximumLevel",
                fieldCategoryName: "Physical",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues();
            // The same substitution applies to the maximum: tanks with an HGL operating range get
            // the maximum level field's value.
            foreach (int tankID in tankDomainIds)
            {
                if ((OperatingRangeTypeEnum)operatingRangOption[tankID] == OperatingRangeTypeEnum.HGL)
                {
                    maxValues[tankID] = maxLevelValues[tankID];
                }
            }
            valueFields.Add("MaxElevation", maxValues);

            IDictionary lowAlarmValues = new SourceFieldManager(
                DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: false,
                unitized: true,
                fieldName: "Physical_TankLowAlarmElevation",
                fieldCategoryName: "Physical",
				wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: tankElementsTable.TableName,
				targetColumn: "LowAlarmElevation",
				outputDataSet: OutputDataSet
			).GetFieldValues();
            IDictionary lowAlarmLevelValues = new SourceFieldManager(
                DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: false,
                unitized: true,
                fieldName: "Physical_TankLowAlarmLevel",
                fieldCategoryName: "Physical",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues();
            // A tank whose low alarm is off has its entry removed, so AddTimeInvariantRows finds
            // no value and LowAlarmElevation stays DBNull. A tank with the alarm on follows the
            // same HGL substitution as above. A null flag makes the Boolean cast throw.
            foreach (int tankID in tankDomainIds)
            {
                if ((Boolean)lowAlarmUsed[tankID])
                {
                    if ((OperatingRangeTypeEnum)operatingRangOption[tankID] == OperatingRangeTypeEnum.HGL)
                    {
                        lowAlarmValues[tankID] = lowAlarmLevelValues[tankID];
                    }
                }
                else
                {
                    lowAlarmValues.Remove(tankID);
                }
            }
            valueFields.Add("LowAlarmElevation", lowAlarmValues);

            IDictionary highAlarmValues = new SourceFieldManager(
                DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: false,
                unitized: true,
                fieldName: "Physical_TankAlarmElevation",
                fieldCategoryName: "Physical",
				wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: tankElementsTable.TableName,
				targetColumn: "HighAlarmElevation",
				outputDataSet: OutputDataSet
			).GetFieldValues();
            IDictionary highAlarmLevelValues = new SourceFieldManager(DomainDataSet,
                tankDomainType,
                tankDomainIds,
                isResultField: false,
                unitized: true,
                fieldName: "Physical_TankAlarmLevel",
                fieldCategoryName: "Physical",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues();
            // High alarms follow the same rule: the entry is removed when the alarm is unused and
            // replaced by the level value for tanks with an HGL range.
            foreach (int tankID in tankDomainIds)
            {
                if ((Boolean)highAlarmUsed[tankID])
                {
                    if ((OperatingRangeTypeEnum)operatingRangOption[tankID] == OperatingRangeTypeEnum.HGL)
                    {
                        highAlarmValues[tankID] = highAlarmLevelValues[tankID];
                    }
                }
                else
                {
                    highAlarmValues.Remove(tankID);
                }
            }
            valueFields.Add("HighAlarmElevation", highAlarmValues);

            // Tank rows reference ElementsPoint, so WritePointElements must have run first.
            TankTableIdentities = ProcessTimeInvariantTable(tankElementsTable,
                                                            tankDomainIds,
                                                            TankTableIdentities,
                                                            "ElementsPoint",
                                                            PointTableIdentities,
                                                            tankDomainType,
                                                            valueFields);
        }

        /// <summary>
        /// Writes the Pump elements to the database.
        /// </summary>
        private void WritePumpElements()
        {
            // Unfortunately, we have to call out the Constant Power and Standard Pumps specifically!
            DataTable pumpElementsTable = OutputDataSet.Tables["ElementsPump"];
            var pumpElementTypes = new List<DomainElementType>(new[]
            {
                DomainElementType.PUMPIMPELLERTYPE1,
                DomainElementType.PUMPTYPE1
            });

            // Pump station labels keyed by station id, used below to turn each pump's station id
            // into its label.
            IDictionary pumpStationManagerIds = DomainDataSet.DomainElementManager((Int32)DomainElementType.PUMP_STATION).ModelingElementField("Label").GetValues();

            foreach (var anElementType in pumpElementTypes)
            {
                var pumpType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)anElementType);
                var pumpIds = GetElementIDCollection(pumpType);
                var valueFields = new Dictionary<string, IDictionary>();

                // DownstreamPipeID holds the model's link id, not a database key.
                // PipeTableIdentities is not filled until WritePipeElements runs later.
                valueFields.Add("DownstreamPipeID", new SourceFieldManager(
                    DomainDataSet,
                    pumpType,
                    pumpIds,
                    isResultField: false,
                    unitized: false,
                    fieldName: "HMITopologyDownstreamLinkID",
                    fieldCategoryName: "HMIDataSetTopology",
                    wantsUploadProcessing: false,
                    uploadID: -1,
                    targetTableName: "",
                    targetColumn: "",
                    outputDataSet: null
                ).GetFieldValues());

                IDictionary pumpStationValues = new SourceFieldManager(
                    DomainDataSet,
                    pumpType,
                    pumpIds,
                    isResultField: false,
                    unitized: false,
                    fieldName: "Physical_PumpStation",
                    fieldCategoryName: "Physical",
                    wantsUploadProcessing: false,
                    uploadID: -1,
                    targetTableName: "",
                    targetColumn: "",
                    outputDataSet: null
                ).GetFieldValues();
                // Pumps with no station keep null and are skipped when rows are built; the others
                // get the station label in place of the id.
                foreach (int id in pumpIds)
                {
                    if (pumpStationValues[id] != null)
                    {
                        pumpStationValues[id] = pumpStationManagerIds[pumpStationValues[id]];
                    }
                }
                valueFields.Add("PumpStation", pumpStationValues);

                IDictionary isVariableSpeed;
                // Only PUMPIMPELLERTYPE1 elements read the variable-speed flag from the model.
                // Every PUMPTYPE1 element is written with IsVariableSpeed true.
                if (anElementType == DomainElementType.PUMPIMPELLERTYPE1)
                {
                    isVariableSpeed = new SourceFieldManager(
                        DomainDataSet,
                        pumpType,
                        pumpIds,
                        isResultField: false,
                        unitized: false,
                        fieldName: "Physical_IsVariableSpeedPump",
                        fieldCategoryName: "Physical",
                        wantsUploadProcessing: false,
                        uploadID: -1,
                        targetTableName: "",
                        targetColumn: "",
                        outputDataSet: null
                    ).GetFieldValues();
                }
                else
                {
                    isVariableSpeed = new Dictionary<int, bool>();
                    foreach (int id in pumpIds)
                    {
                        isVariableSpeed[id] = true;
                    }
                }
                valueFields.Add("IsVariableSpeed", isVariableSpeed);

                // Both pump types add to the same PumpTableIdentities map, which WritePumpResults
                // later uses for both types.
                PumpTableIdentities = ProcessTimeInvariantTable(pumpElementsTable,
                                                                pumpIds,
                                                                PumpTableIdentities,
                                                                "ElementsPoint",
                                                                PointTableIdentities,
                                                                pumpType,
                                                                valueFields);
            }
        }

        /// <summary>
        /// Writes the Valve elements to the database.
        /// </summary>
        private void WriteValveElements()
        {
            // Unfortunately, we have to call out the various Valve Elements specifically, since none should include the Isolation Valves: prv, fcv, psv,
            // tcv, pbv, and gpv.
            DataTable valveElementsTable = OutputDataSet.Tables["ElementsValve"];
            var valveElementTypes = new List<DomainElementType>(new[]
            {
                DomainElementType.PRV,
                DomainElementType.FCV,
                DomainElementType.TCV,
                DomainElementType.PBV,
                DomainElementType.PSV,
                DomainElementType.GPV
            });

            // Each valve type is processed separately, but all of them land in ElementsValve and
            // in one ValveTableIdentities map. Besides the ElementsPoint key, only Diameter is
            // written.
            foreach (var anElementType in valveElementTypes)
            {
                var valveType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)anElementType);
                var valveIds = GetElementIDCollection(valveType);

                var valueFields = new Dictionary<string, IDictionary>();
                valueFields.Add("Diameter", new SourceFieldManager(
                    DomainDataSet,
                    valveType,
                    valveIds,
                    isResultField: false,
                    unitized: true,
                    fieldName: "Physical_ValveDiameter",
                    fieldCategoryName: "Physical",
					wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: valveElementsTable.TableName,
					targetColumn: "Diameter",
					outputDataSet: OutputDataSet
				).GetFieldValues());

                ValveTableIdentities = ProcessTimeInvariantTable(valveElementsTable,
                                                                 valveIds,
                                                                 ValveTableIdentities,
                                                                 "ElementsPoint",
                                                                 PointTableIdentities,
                                                                 valveType,
                                                                 valueFields);
            }
        }

        /// <summary>
        /// Writes the isolation valve elements to the database.
        /// </summary>
        private void WriteIsolationValveElements()
        {
            DataTable isolationValveElementsTable = OutputDataSet.Tables["ElementsIsolationValve"];
            IDomainElementType isolationValveType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)DomainElementType.ISOLATION_VALVE);
            HmIDCollection isolationValveIds = GetElementIDCollection(isolationValveType);

            var valueFields = new Dictionary<string, IDictionary>();
            valueFields.Add("Diameter", new SourceFieldManager(
                DomainDataSet,
                isolationValveType,
                isolationValveIds,
                isResultField: false,
                unitized: true,
                fieldName: "Physical_ValveDiameter",
                fieldCategoryName: "Physical",
				wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: isolationValveElementsTable.TableName,
				targetColumn: "Diameter",
				outputDataSet: OutputDataSet
			).GetFieldValues());
            valueFields.Add("IsOperable", new SourceFieldManager(
                DomainDataSet,
                isolationValveType,
                isolationValveIds,
                isResultField: false,
                unitized: false,
                fieldName: "Physical_ValveDiameter",
                fieldCategoryName: "Physical",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues());
            // AssociatedPipeID is the model's link id for the valve's reference link, not a
            // database key.
            valueFields.Add("AssociatedPipeID", new SourceFieldManager(
                DomainDataSet,
                isolationValveType,
                isolationValveIds,
                isResultField: false,
                unitized: false,
                fieldName: "HMITopologyReferenceNodeLinkID",
                fieldCategoryName: "HMIDataSetTopology",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues());

            // Tweak the InitialSettings results string.
            IDictionary initialSettings = new SourceFieldManager(
                DomainDataSet,
                isolationValveType,
                isolationValveIds,
                isResultField: false,
                unitized: false,
                fieldName: "IsolationValveInitialSetting",
                fieldCategoryName: "InitialSettings",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues();
            // Initial settings 1 and 0 become "Closed" and "Open"; any other integer is written
            // unchanged, and a null setting makes the int cast throw.
            foreach (int anId in isolationValveIds)
            {
                if ((int)initialSettings[anId] == 1)
                {
                    initialSettings[anId] = "Closed";
                }
                else if ((int)initialSettings[anId] == 0)
                {
                    initialSettings[anId] = "Open";
                }
            }
            valueFields.Add("InitialSetting", initialSettings);

            IsolationValveTableIdentities = ProcessTimeInvariantTable(isolationValveElementsTable,
                                                                      isolationValveIds,
                                                                      IsolationValveTableIdentities,
                                                                      "ElementsPoint",
                                                                      PointTableIdentities,
                                                                      isolationValveType,
                                                                      valueFields);
        }

        /// <summary>
        /// Writes the pipe elements to the database.
        /// </summary>
        private void WritePipeElements()
        {
            DataTable pipeElementsTable = OutputDataSet.Tables["ElementsPipe"];
            IDomainElementType pipeType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)DomainElementType.PIPE);
            HmIDCollection pipeIds = GetElementIDCollection(pipeType);

            var valueFields = new Dictionary<string, IDictionary>();
            // Length and MinorLossCoefficient are read as result fields rather than input fields;
            // only Length gets upload processing.
            valueFields.Add("Length", new SourceFieldManager(
                DomainDataSet,
                pipeType,
                pipeIds,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoPipeLengthResults_PipeUnifiedLength",
                fieldCategoryName: "IdahoPipeLengthResults",
				wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: pipeElementsTable.TableName,
				targetColumn: "Length",
				outputDataSet: OutputDataSet
			).GetFieldValues());
            valueFields.Add("Diameter", new SourceFieldManager(
                DomainDataSet,
                pipeType,
                pipeIds,
                isResultField: false,
                unitized: true,
                fieldName: "Physical_PipeDiameter",
                fieldCategoryName: "Physical",
				wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: pipeElementsTable.TableName,
				targetColumn: "Diameter",
				outputDataSet: OutputDataSet
			).GetFieldValues());
            valueFields.Add("MinorLossCoefficient", new SourceFieldManager(
                DomainDataSet,
                pipeType,
                pipeIds,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoMinorLossData_UnifiedMinorLossCoefficient",
                fieldCategoryName: "IdahoMinorLossData",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues());
            // StartNodeID and StopNodeID are the model's node ids, not database keys.
            valueFields.Add("StartNodeID", new SourceFieldManager(
                DomainDataSet,
                pipeType,
                pipeIds,
                isResultField: false,
                unitized: false,
                fieldName: "HMITopologyStartNodeID",
                fieldCategoryName: "HMIDataSetTopology",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues());
            valueFields.Add("StopNodeID", new SourceFieldManager(
                DomainDataSet,
                pipeType,
                pipeIds,
                isResultField: false,
                unitized: false,
                fieldName: "HMITopologyStopNodeID",
                fieldCategoryName: "HMIDataSetTopology",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ).GetFieldValues());

            // The source of the Roughness column depends on the scenario's friction method. Only
            // the Darcy-Weisbach value is unitized and registered for upload processing; the other
            // three are written as plain numbers.
            var frictionMethod = (EpaNetEngine_FrictionMethodEnum)DomainDataSet.ScenarioManager.CalculationOptionsManager("EpaNetEngine").CalculationOptionsField("FrictionMethod").GetValue(CalcOptionsID);
            string roughnessMethod;
            switch (frictionMethod)
            {
                case EpaNetEngine_FrictionMethodEnum.DarcyWeisbachType:
                    valueFields.Add("Roughness", new SourceFieldManager(
                        DomainDataSet,
                        pipeType,
                        pipeIds,
                        isResultField: false,
                        unitized: true,
                        fieldName: "Physical_DarcyWeisbachE",
                        fieldCategoryName: "Physical",
						wantsUploadProcessing: true,
						uploadID: UploadID,
						targetTableName: pipeElementsTable.TableName,
						targetColumn: "Roughness",
						outputDataSet: OutputDataSet
					).GetFieldValues());
                    roughnessMethod = "Darcy-Weisbach e";
                    break;
                case EpaNetEngine_FrictionMethodEnum.HazenWilliamsType:
                    valueFields.Add("Roughness", new SourceFieldManager(
                        DomainDataSet,
                        pipeType,
                        pipeIds,
                        isResultField: false,
                        unitized: false,
                        fieldName: "Physical_HazenWilliamsC",
                        fieldCategoryName: "Physical",
                        wantsUploadProcessing: false,
                        uploadID: -1,
                        targetTableName: "",
                        targetColumn: "",
                        outputDataSet: null
                    ).GetFieldValues());
                    roughnessMethod = "Hazen-Williams";
                    break;
                case EpaNetEngine_FrictionMethodEnum.MannignsNType:
                    valueFields.Add("Roughness", new SourceFieldManager(
                        DomainDataSet,
                        pipeType,
                        pipeIds,
                        isResultField: false,
                        unitized: false,
                        fieldName: "Physical_PipeMannings",
                        fieldCategoryName: "Physical",
                        wantsUploadProcessing: false,
                        uploadID: -1,
                        targetTableName: "",
                        targetColumn: "",
                        outputDataSet: null
                    ).GetFieldValues());
                    roughnessMethod = "Mannings N";
                    break;
                case EpaNetEngine_FrictionMethodEnum.ModHWCType:
                    valueFields.Add("Roughness", new SourceFieldManager(
                        DomainDataSet,
                        pipeType,
                        pipeIds,
                        isResultField: false,
                        unitized: false,
                        fieldName: "Physical_ModifiedHazenWilliamsCR",
                        fieldCategoryName: "Physical",
                        wantsUploadProcessing: false,
                        uploadID: -1,
                        targetTableName: "",
                        targetColumn: "",
                        outputDataSet: null
                    ).GetFieldValues());
                    roughnessMethod = "Modified Hazen-Williams";
                    break;
                default:
                    // An unrecognized friction method throws. Inside Transaction_Upload this
                    // aborts the upload, and with rollbacks enabled everything written so far is
                    // rolled back.
                    throw new Exception(string.Format("Unsupported Friction Method: {0}", frictionMethod));
            }

            // A detached one-column row from an empty clone of Uploads lets UpdateRows set only
            // FrictionMethod on this upload's row, which ShouldStartUpload inserted earlier.
            var newUploadRow = OutputDataSet.Tables["Uploads"].Clone().DefaultView.ToTable(false, "FrictionMethod").NewRow();
            newUploadRow["FrictionMethod"] = roughnessMethod;
            var filter = new DatabaseQueryFilter("UploadsKey", "=", UploadID.ToString(), "AND");
            DatabaseQueryFilter[] queryFilters = { filter };
            DatabaseHelper.UpdateRows("Uploads", newUploadRow, queryFilters, Connection);

            // Pipes reference Elements directly because they have no ElementsPoint row.
            PipeTableIdentities = ProcessTimeInvariantTable(pipeElementsTable,
                                                            pipeIds,
                                                            PipeTableIdentities,
                                                            "Elements",
                                                            ElementTableIdentities,
                                                            pipeType,
                                                            valueFields);
        }

        /// <summary>
        /// Writes the Timestep entries to the Database.
        /// </summary>
        private void WriteTimesteps()
        {
            DataTable timestepsTable = OutputDataSet.Tables["ResultsTimesteps"];

            if (Logger != null)
            {
                Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Verbose, "Writing to table " + timestepsTable.TableName + ".");
            }
            Int64 startDateTimeTicks = GetStartDateTimeInTicks();
             Int32[] timeSteps = GetTimeStepsFromReader();

            // One row per time step. For a start of 08:00 and steps {0, 900, 1800}, the rows get
            // 08:00, 08:15 and 08:30.
            foreach (var seconds in timeSteps)
            {
                DateTime timestepDateTime = new DateTime(startDateTimeTicks).AddSeconds(seconds);
                DataRow newRow = timestepsTable.NewRow();
                newRow["Uploads_RelatedUploadKey"] = UploadID;
                newRow["Timestep"] = timestepDateTime;
                timestepsTable.Rows.Add(newRow);
            }

            // Keys are paired with time steps by position, so the i-th key returned belongs to the
            // i-th time step; AddTimeVariantRows uses the same index to link result rows.
            Int64[] timestepsTableIds = UploadAndClearTable(timestepsTable);
            // The map is created on first use and then filled entry by entry under each time step
            // index.
            if (TimestepTableIdentities == null)
            {
                TimestepTableIdentities = new Dictionary<int, long>();
            }
            for (int i = 0; i < timeSteps.Length; i++)
            {
                TimestepTableIdentities[i] = timestepsTableIds[i];
            }
        }

        /// <summary>
        /// Writes the Junction Results to the Database.
        /// </summary>
        private void WriteJunctionResults()
        {
            DataTable resultTable = OutputDataSet.Tables["ResultsJunction"];
            IDomainElementType elementType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)DomainElementType.JUNCTION_NODE);
            HmIDCollection elementIDs = GetElementIDCollection(elementType);

            // Columns are held as SourceFieldManager objects rather than values, because
            // AddTimeVariantRows asks each one for its values one time step at a time.
            var resultFields = new Dictionary<string, SourceFieldManager>();
            resultFields.Add("Pressure", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoPressureNodeResults_NodePressure",
                fieldCategoryName: "IdahoPressureNodeResults",
                wantsUploadProcessing: true,
                uploadID: UploadID,
                targetTableName: resultTable.TableName,
                targetColumn: "Pressure",
                OutputDataSet
            ));
            resultFields.Add("HGL", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoNodeResults_NodeHgl",
                fieldCategoryName: "IdahoNodeResults",
                wantsUploadProcessing: true,
                uploadID: UploadID,
                targetTableName: resultTable.TableName,
                targetColumn: "HGL",
                OutputDataSet
            ));
            resultFields.Add("Demand", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoDemandNodeResults_NodeDemand",
                fieldCategoryName: "IdahoDemandNodeResults",
                wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: resultTable.TableName,
				targetColumn: "Demand",
				OutputDataSet
			));

            // Water quality columns depend on CalculationType: AgeType adds Age, ConstituentType
            // adds Constituent, TraceType adds Trace, and AllQStatisticsType adds all three. Any
            // other type writes only Pressure, HGL and Demand.
            if (CalculationType == EpaNetEngine_CalculationTypeEnum.AgeType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
            {
                resultFields.Add("Age", new SourceFieldManager(
                    DomainDataSet,
                    elementType,
                    elementIDs,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoWaterQualityResults_CalculatedAge",
                    fieldCategoryName: "IdahoWaterQualityResults",
                    wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: resultTable.TableName,
					targetColumn: "Age",
					OutputDataSet
				));
            }

            if (CalculationType == EpaNetEngine_CalculationTypeEnum.ConstituentType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
            {
                resultFields.Add("Constituent", new SourceFieldManager(
                    DomainDataSet,
                    elementType,
                    elementIDs,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoWaterQualityResults_CalculatedConcentration",
                    fieldCategoryName: "IdahoWaterQualityResults",
                    wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: resultTable.TableName,
					targetColumn: "Constituent",
					OutputDataSet
				));
            }

            if (CalculationType == EpaNetEngine_CalculationTypeEnum.TraceType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
            {
                resultFields.Add("Trace", new SourceFieldManager(
                    DomainDataSet,
                    elementType,
                    elementIDs,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoWaterQualityResults_CalculatedTrace",
                    fieldCategoryName: "IdahoWaterQualityResults",
                    wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: resultTable.TableName,
					targetColumn: "Trace",
					OutputDataSet
				));
            }

            // Each junction result row references the junction's ElementsJunction key, so
            // WriteJunctionElements must have filled JunctionTableIdentities first.
            ProcessTimeVariantTable(resultTable, elementIDs, "ElementsJunction", JunctionTableIdentities, elementType, resultFields);
        }

        /// <summary>
        /// Writes the Hydrant Results to the Database.
        /// </summary>
        private void WriteHydrantResults()
        {
            DataTable resultTable = OutputDataSet.Tables["ResultsHydrant"];
            IDomainElementType elementType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)DomainElementType.HYDRANT);
            HmIDCollection elementIDs = GetElementIDCollection(elementType);

            // Hydrant results use the same columns and calculation-type rules as junctions, but
            // their rows reference ElementsHydrant keys.
            var resultFields = new Dictionary<string, SourceFieldManager>();
            resultFields.Add("Pressure", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoPressureNodeResults_NodePressure",
                fieldCategoryName: "IdahoPressureNodeResults",
                wantsUploadProcessing: true,
                uploadID: UploadID,
                targetTableName: resultTable.TableName,
                targetColumn: "Pressure",
                OutputDataSet
            ));
            resultFields.Add("HGL", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoNodeResults_NodeHgl",
                fieldCategoryName: "IdahoNodeResults",
                wantsUploadProcessing: true,
                uploadID: UploadID,
                targetTableName: resultTable.TableName,
                targetColumn: "HGL",
                OutputDataSet
            ));
            resultFields.Add("Demand", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoDemandNodeResults_NodeDemand",
                fieldCategoryName: "IdahoDemandNodeResults",
                wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: resultTable.TableName,
				targetColumn: "Demand",
				OutputDataSet
			));

            // Same calculation-type rule as for junctions: AllQStatisticsType adds all three water
            // quality columns.
            if (CalculationType == EpaNetEngine_CalculationTypeEnum.AgeType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
            {
                resultFields.Add("Age", new SourceFieldManager(
                    DomainDataSet,
                    elementType,
                    elementIDs,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoWaterQualityResults_CalculatedAge",
                    fieldCategoryName: "IdahoWaterQualityResults",
                    wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: resultTable.TableName,
					targetColumn: "Age",
					OutputDataSet
				));
            }

            if (CalculationType == EpaNetEngine_CalculationTypeEnum.ConstituentType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
            {
                resultFields.Add("Constituent", new SourceFieldManager(
                    DomainDataSet,
                    elementType,
                    elementIDs,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoWaterQualityResults_CalculatedConcentration",
                    fieldCategoryName: "IdahoWaterQualityResults",
                    wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: resultTable.TableName,
					targetColumn: "Constituent",
					OutputDataSet
				));
            }

            if (CalculationType == EpaNetEngine_CalculationTypeEnum.TraceType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
            {
                resultFields.Add("Trace", new SourceFieldManager(
                    DomainDataSet,
                    elementType,
                    elementIDs,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoWaterQualityResults_CalculatedTrace",
                    fieldCategoryName: "IdahoWaterQualityResults",
                    wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: resultTable.TableName,
					targetColumn: "Trace",
					OutputDataSet
				));
            }

            ProcessTimeVariantTable(resultTable, elementIDs, "ElementsHydrant", HydrantTableIdentities, elementType, resultFields);
        }

        /// <summary>
        /// Writes the Reservoir Results to the Database.
        /// </summary>
        private void WriteReservoirResults()
        {
            DataTable resultTable = OutputDataSet.Tables["ResultsReservoir"];
            IDomainElementType elementType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)DomainElementType.RESERVOIR);
            HmIDCollection elementIDs = GetElementIDCollection(elementType);

            var resultFields = new Dictionary<string, SourceFieldManager>();
            // Reservoirs write HGL and FlowInNet but no Pressure or Demand column.
            resultFields.Add("HGL", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoNodeResults_NodeHgl",
                fieldCategoryName: "IdahoNodeResults",
                wantsUploadProcessing: true,
                uploadID: UploadID,
                targetTableName: resultTable.TableName,
                targetColumn: "HGL",
                OutputDataSet
            ));
            // FlowInNet is filled from the node demand result field.
            resultFields.Add("FlowInNet", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoDemandNodeResults_NodeDemand",
                fieldCategoryName: "IdahoDemandNodeResults",
                wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: resultTable.TableName,
				targetColumn: "FlowInNet",
				OutputDataSet
			));

            if (CalculationType == EpaNetEngine_CalculationTypeEnum.AgeType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
            {
                resultFields.Add("Age", new SourceFieldManager(
                    DomainDataSet,
                    elementType,
                    elementIDs,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoWaterQualityResults_CalculatedAge",
                    fieldCategoryName: "IdahoWaterQualityResults",
                    wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: resultTable.TableName,
					targetColumn: "Age",
					OutputDataSet
				));
            }

            if (CalculationType == EpaNetEngine_CalculationTypeEnum.ConstituentType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
            {
                resultFields.Add("Constituent", new SourceFieldManager(
                    DomainDataSet,
                    elementType,
                    elementIDs,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoWaterQualityResults_CalculatedConcentration",
                    fieldCategoryName: "IdahoWaterQualityResults",
                    wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: resultTable.TableName,
					targetColumn: "Constituent",
					OutputDataSet
				));
            }

            if (CalculationType == EpaNetEngine_CalculationTypeEnum.TraceType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
            {
                resultFields.Add("Trace", new SourceFieldManager(
                    DomainDataSet,
                    elementType,
                    elementIDs,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoWaterQualityResults_CalculatedTrace",
                    fieldCategoryName: "IdahoWaterQualityResults",
                    wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: resultTable.TableName,
					targetColumn: "Trace",
					OutputDataSet
				));
            }

            ProcessTimeVariantTable(resultTable, elementIDs, "ElementsReservoir", ReservoirTableIdentities, elementType, resultFields);
        }

        /// <summary>
        /// Writes the Tank Results to the Database.
        /// </summary>
        private void WriteTankResults()
        {
            DataTable resultTable = OutputDataSet.Tables["ResultsTank"];
            IDomainElementType elementType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)DomainElementType.TANK);
            HmIDCollection elementIDs = GetElementIDCollection(elementType);

            var resultFields = new Dictionary<string, SourceFieldManager>();
            // Tanks write Level, PercentFull, HGL and FlowInNet, plus the water quality columns
            // the calculation type selects.
            resultFields.Add("Level", new SourceFieldManager(DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoConventionalTankResults_CalculatedTankLevel",
                fieldCategoryName: "IdahoConventionalTankResults",
                wantsUploadProcessing: true,
                uploadID: UploadID,
                targetTableName: resultTable.TableName,
                targetColumn: "Level",
                OutputDataSet
            ));
            // PercentFull is not unitized and gets no upload processing, so no unit handling is
            // requested for it.
            resultFields.Add("PercentFull", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: false,
                fieldName: "IdahoConventionalTankResults_CalculatedPercentFull",
                fieldCategoryName: "IdahoConventionalTankResults",
                wantsUploadProcessing: false,
                uploadID: -1,
                targetTableName: "",
                targetColumn: "",
                outputDataSet: null
            ));
            resultFields.Add("HGL", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoNodeResults_NodeHgl",
                fieldCategoryName: "IdahoNodeResults",
                wantsUploadProcessing: true,
                uploadID: UploadID,
                targetTableName: resultTable.TableName,
                targetColumn: "HGL",
                OutputDataSet
            ));
            // As for reservoirs, FlowInNet is taken from the node demand result field.
            resultFields.Add("FlowInNet", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoDemandNodeResults_NodeDemand",
                fieldCategoryName: "IdahoDemandNodeResults",
                wantsUploadProcessing: true,
				uploadID: UploadID,
				targetTableName: resultTable.TableName,
				targetColumn: "FlowInNet",
				OutputDataSet
			));

            if (CalculationType == EpaNetEngine_CalculationTypeEnum.AgeType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
            {
                resultFields.Add("Age", new SourceFieldManager(
                    DomainDataSet,
                    elementType,
                    elementIDs,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoWaterQualityResults_CalculatedAge",
                    fieldCategoryName: "IdahoWaterQualityResults",
                    wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: resultTable.TableName,
					targetColumn: "Age",
					OutputDataSet
				));
            }

            if (CalculationType == EpaNetEngine_CalculationTypeEnum.ConstituentType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
            {
                resultFields.Add("Constituent", new SourceFieldManager(
                    DomainDataSet,
                    elementType,
                    elementIDs,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoWaterQualityResults_CalculatedConcentration",
                    fieldCategoryName: "IdahoWaterQualityResults",
                    wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: resultTable.TableName,
					targetColumn: "Constituent",
					OutputDataSet
				));
            }

            if (CalculationType == EpaNetEngine_CalculationTypeEnum.TraceType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
            {
                resultFields.Add("Trace", new SourceFieldManager(
                    DomainDataSet,
                    elementType,
                    elementIDs,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoWaterQualityResults_CalculatedTrace",
                    fieldCategoryName: "IdahoWaterQualityResults",
                    wantsUploadProcessing: true,
					uploadID: UploadID,
					targetTableName: resultTable.TableName,
					targetColumn: "Trace",
					OutputDataSet
				));
            }

            ProcessTimeVariantTable(resultTable, elementIDs, "ElementsTank", TankTableIdentities, elementType, resultFields);
        }

        /// <summary>
        /// Writes the Pump Results to the Database.
        /// </summary>
        private void WritePumpResults()
        {
            DataTable resultTable = OutputDataSet.Tables["ResultsPump"];
            // Unfortunately, we have to call out the Constant Power and Standard Pumps specifically!
            var pumpElementTypes = new List<DomainElementType>(new[]
            {
                DomainElementType.PUMPIMPELLERTYPE1,
                DomainElementType.PUMPTYPE1
            });

            // Both pump types write into ResultsPump in turn, each with its own field managers but
            // the shared PumpTableIdentities map.
            foreach (var anElementType in pumpElementTypes)
            {
                var pumpType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)anElementType);
                var pumpIds = GetElementIDCollection(pumpType);

                var resultFields = new Dictionary<string, SourceFieldManager>();
                resultFields.Add("Flow", new SourceFieldManager(
                    DomainDataSet,
                    pumpType,
                    pumpIds,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoPumpResults_ResultDischarge",
                    fieldCategoryName: "IdahoPumpResults",
                    wantsUploadProcessing: true,
                    uploadID: UploadID,
                    targetTableName: resultTable.TableName,
                    targetColumn: "Flow",
                    OutputDataSet
                ));
                resultFields.Add("PumpHead", new SourceFieldManager(
                    DomainDataSet,
                    pumpType,
                    pumpIds,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoPumpResults_ResultPumpHead",
                    fieldCategoryName: "IdahoPumpResults",
                    wantsUploadProcessing: true,
                    uploadID: UploadID,
                    targetTableName: resultTable.TableName,
                    targetColumn: "PumpHead",
                    OutputDataSet
                ));
                resultFields.Add("RelativeSpeed", new SourceFieldManager(
                    DomainDataSet,
                    pumpType,
                    pumpIds,
                    isResultField: true,
                    unitized: false,
                    fieldName: "IdahoPumpResults_ResultRelativeSpeed",
                    fieldCategoryName: "IdahoPumpResults",
                    wantsUploadProcessing: false,
                    uploadID: -1,
                    targetTableName: "",
                    targetColumn: "",
                    outputDataSet: null
                ));
                // Status is read raw. AddTimeVariantRows turns it into text with
                // ConvertPumpStatusResult because this column is named Status and the table is
                // ResultsPump.
                resultFields.Add("Status", new SourceFieldManager(
                    DomainDataSet,
                    pumpType,
                    pumpIds,
                    isResultField: true,
                    unitized: false,
                    fieldName: "PumpResultControlStatus",
                    fieldCategoryName: "IdahoPumpResults",
                    wantsUploadProcessing: false,
                    uploadID: -1,
                    targetTableName: "",
                    targetColumn: "",
                    outputDataSet: null
                ));

                // Pump water quality columns follow the same calculation-type rule as the node
                // results.
                if (CalculationType == EpaNetEngine_CalculationTypeEnum.AgeType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
                {
                    resultFields.Add("Age", new SourceFieldManager(
                        DomainDataSet,
                        pumpType,
                        pumpIds,
                        isResultField: true,
                        unitized: true,
                        fieldName: "IdahoWaterQualityResults_CalculatedAge",
                        fieldCategoryName: "IdahoWaterQualityResults",
                        wantsUploadProcessing: true,
						uploadID: UploadID,
						targetTableName: resultTable.TableName,
						targetColumn: "Age",
						OutputDataSet
					));
                }

                if (CalculationType == EpaNetEngine_CalculationTypeEnum.ConstituentType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
                {
                    resultFields.Add("Constituent", new SourceFieldManager(
                        DomainDataSet,
                        pumpType,
                        pumpIds,
                        isResultField: true,
                        unitized: true,
                        fieldName: "IdahoWaterQualityResults_CalculatedConcentration",
                        fieldCategoryName: "IdahoWaterQualityResults",
                        wantsUploadProcessing: true,
						uploadID: UploadID,
						targetTableName: resultTable.TableName,
						targetColumn: "Constituent",
						OutputDataSet
					));
                }

                if (CalculationType == EpaNetEngine_CalculationTypeEnum.TraceType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
                {
                    resultFields.Add("Trace", new SourceFieldManager(
                        DomainDataSet,
                        pumpType,
                        pumpIds,
                        isResultField: true,
                        unitized: true,
                        fieldName: "IdahoWaterQualityResults_CalculatedTrace",
                        fieldCategoryName: "IdahoWaterQualityResults",
                        wantsUploadProcessing: true,
						uploadID: UploadID,
						targetTableName: resultTable.TableName,
						targetColumn: "Trace",
						OutputDataSet
					));
                }

                ProcessTimeVariantTable(resultTable, pumpIds, "ElementsPump", PumpTableIdentities, pumpType, resultFields);
            }
        }

        /// <summary>
        /// Writes the Valve Results to the Database.
        /// </summary>
        private void WriteValveResults()
        {
            DataTable resultTable = OutputDataSet.Tables["ResultsValve"];
            // Unfortunately, we have to call out the various Valve Elements specifically, since none should include the Isolation Valves: prv, fcv, psv,
            // tcv, pbv, and gpv.
            var valveElementTypes = new List<DomainElementType>(new[]
            {
                DomainElementType.PRV,
                DomainElementType.FCV,
                DomainElementType.TCV,
                DomainElementType.PBV,
                DomainElementType.PSV,
                DomainElementType.GPV
            });

            // Each valve type is written in turn into ResultsValve, with ValveTableIdentities
            // shared by all six types.
            foreach (var anElementType in valveElementTypes)
            {
                var valveType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)anElementType);
                var valveIds = GetElementIDCollection(valveType);

                var resultFields = new Dictionary<string, SourceFieldManager>();
                resultFields.Add("Flow", new SourceFieldManager(
                    DomainDataSet,
                    valveType,
                    valveIds,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoValveResults_ValveDischarge",
                    fieldCategoryName: "IdahoValveResults",
                    wantsUploadProcessing: true,
                    uploadID: UploadID,
                    targetTableName: resultTable.TableName,
                    targetColumn: "Flow",
                    OutputDataSet
                ));
                resultFields.Add("Headloss", new SourceFieldManager(
                    DomainDataSet,
                    valveType,
                    valveIds,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoValveResults_ValveHeadloss",
                    fieldCategoryName: "IdahoValveResults",
                    wantsUploadProcessing: true,
                    uploadID: UploadID,
                    targetTableName: resultTable.TableName,
                    targetColumn: "Headloss",
                    OutputDataSet
                ));
                resultFields.Add("Velocity", new SourceFieldManager(
                    DomainDataSet,
                    valveType,
                    valveIds,
                    isResultField: true,
                    unitized: true,
                    fieldName: "IdahoValveResults_ValveVelocity",
                    fieldCategoryName: "IdahoValveResults",
                    wantsUploadProcessing: true,
                    uploadID: UploadID,
                    targetTableName: resultTable.TableName,
                    targetColumn: "Velocity",
                    OutputDataSet
                ));
                // The raw valve status is turned into text by ConvertValveStatusResult while the
                // rows are built.
                resultFields.Add("Status", new SourceFieldManager(
                    DomainDataSet,
                    valveType,
                    valveIds,
                    isResultField: true,
                    unitized: false,
                    fieldName: "ValveResultControlStatus",
                    fieldCategoryName: "IdahoValveResults",
                    wantsUploadProcessing: false,
                    uploadID: -1,
                    targetTableName: "",
                    targetColumn: "",
                    outputDataSet: null
                ));

                if (CalculationType == EpaNetEngine_CalculationTypeEnum.AgeType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
                {
                    resultFields.Add("Age", new SourceFieldManager(
                        DomainDataSet,
                        valveType,
                        valveIds,
                        isResultField: true,
                        unitized: true,
                        fieldName: "IdahoWaterQualityResults_CalculatedAge",
                        fieldCategoryName: "IdahoWaterQualityResults",
                        wantsUploadProcessing: true,
						uploadID: UploadID,
						targetTableName: resultTable.TableName,
						targetColumn: "Age",
						OutputDataSet
					));
                }

                if (CalculationType == EpaNetEngine_CalculationTypeEnum.ConstituentType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
                {
                    resultFields.Add("Constituent", new SourceFieldManager(
                        DomainDataSet,
                        valveType,
                        valveIds,
                        isResultField: true,
                        unitized: true,
                        fieldName: "IdahoWaterQualityResults_CalculatedConcentration",
                        fieldCategoryName: "IdahoWaterQualityResults",
                        wantsUploadProcessing: true,
						uploadID: UploadID,
						targetTableName: resultTable.TableName,
						targetColumn: "Constituent",
						OutputDataSet
					));
                }

                if (CalculationType == EpaNetEngine_CalculationTypeEnum.TraceType || CalculationType == EpaNetEngine_CalculationTypeEnum.AllQStatisticsType)
                {
                    resultFields.Add("Trace", new SourceFieldManager(
                        DomainDataSet,
                        valveType,
                        valveIds,
                        isResultField: true,
                        unitized: true,
                        fieldName: "IdahoWaterQualityResults_CalculatedTrace",
                        fieldCategoryName: "IdahoWaterQualityResults",
                        wantsUploadProcessing: true,
						uploadID: UploadID,
						targetTableName: resultTable.TableName,
						targetColumn: "Trace",
						OutputDataSet
					));
                }

                ProcessTimeVariantTable(resultTable, valveIds, "ElementsValve", ValveTableIdentities, valveType, resultFields);
            }
        }

        /// <summary>
        /// Writes the Pipe Results to the Database.
        /// </summary>
        private void WritePipeResults()
        {
            DataTable resultTable = OutputDataSet.Tables["ResultsPipe"];
            IDomainElementType elementType = DomainDataSet.DomainDataSetType().DomainElementType((Int32)DomainElementType.PIPE);
            HmIDCollection elementIDs = GetElementIDCollection(elementType);

            var resultFields = new Dictionary<string, SourceFieldManager>();
            // Pipes write only Flow, HeadlossGradient and Velocity; no water quality columns are
            // added, whatever the calculation type.
            resultFields.Add("Flow", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoPipeResults_PipeDischarge",
                fieldCategoryName: "IdahoPipeResults",
                wantsUploadProcessing: true,
                uploadID: UploadID,
                targetTableName: resultTable.TableName,
                targetColumn: "Flow",
                OutputDataSet
            ));
            resultFields.Add("HeadlossGradient", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoPipeResults_PipeHeadlossGradient",
                fieldCategoryName: "IdahoPipeResults",
                wantsUploadProcessing: true,
                uploadID: UploadID,
                targetTableName: resultTable.TableName,
                targetColumn: "HeadlossGradient",
                OutputDataSet
            ));
            resultFields.Add("Velocity", new SourceFieldManager(
                DomainDataSet,
                elementType,
                elementIDs,
                isResultField: true,
                unitized: true,
                fieldName: "IdahoPipeResults_PipeVelocity",
                fieldCategoryName: "IdahoPipeResults",
                wantsUploadProcessing: true,
                uploadID: UploadID,
                targetTableName: resultTable.TableName,
                targetColumn: "Velocity",
                OutputDataSet
            ));

            // Pipe results reference the ElementsPipe keys that WritePipeElements filled before
            // the time steps were written.
            ProcessTimeVariantTable(resultTable, elementIDs, "ElementsPipe", PipeTableIdentities, elementType, resultFields);
        }

        /// <summary>
        /// Process the time invariant table by adding the entires to the underlying output dataset and uploading the contents of the dataset to the database.
        /// </summary>
        /// <remarks>
        /// Returns the tableIdentities dictionary with the additional inserted rows of this table.
        /// </remarks>
        private Dictionary<int, long> ProcessTimeInvariantTable(DataTable table,
            HmIDCollection elementIDs,
            Dictionary<int, long> tableIdentities,
            string referenceTableName,
            Dictionary<int, long> referenceTableIdentities,
            IDomainElementType elementType,
            Dictionary<string, IDictionary> columnValues = null,
            Dictionary<string, object> columnConstants = null)
        {
            if (Logger != null)
            {
                Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Verbose, "Writing " + elementType.Label + " elements to table " + table.TableName);
            }
            // The order of ids from ToArray must match the order in which AddTimeInvariantRows
            // iterates the same collection, because generated keys are paired with ids by
            // position: the third key returned belongs to the third id.
            var elementIdList = new List<int>();
            elementIdList.AddRange(elementIDs.ToArray());

            // Null column maps become empty, so an element table can be written with nothing but
            // its reference key.
            if (columnValues == null)
            {
                columnValues = new Dictionary<string, IDictionary>();
            }
            if (columnConstants == null)
            {
                columnConstants = new Dictionary<string, object>();
            }

            AddTimeInvariantRows(table, elementIDs, columnConstants, columnValues, referenceTableName, referenceTableIdentities);
            // Rows are inserted and the local table is emptied, so the next element type written
            // to the same table starts from zero rows and the returned keys line up with its ids
            // only.
            Int64[] newIDs = UploadAndClearTable(table);
            // A null map is created here. Otherwise keys are added to the existing map, and a
            // repeated element id overwrites its earlier key.
            if (tableIdentities == null)
            {
                tableIdentities = new Dictionary<int, long>();
            }
            for (int i = 0; i < elementIdList.Count; i++)
            {
                tableIdentities[elementIdList[i]] = newIDs[i];
            }

            // Returned so that the caller can store the same map back in its property.
            return tableIdentities;
        }

        /// <summary>
        /// Process the time variant table by adding the entires to the underlying output dataset.
        /// </summary>
        private void ProcessTimeVariantTable(DataTable table,
            HmIDCollection elementIDs,
            string referenceTableName,
            Dictionary<int, long> referenceTableIdentities,
            IDomainElementType elementType,
            Dictionary<string, SourceFieldManager> columnFields = null,
            Dictionary<string, object> columnConstants = null)
        {
            if (Logger != null)
            {
                Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Verbose, "Writing " + elementType.Label + " results to table " + table.TableName);
            }
            if (columnFields == null)
            {
                columnFields = new Dictionary<string, SourceFieldManager>();
            }
            if (columnConstants == null)
            {
                columnConstants = new Dictionary<string, object>();
            }

            // Time-variant rows reference the element through its type-specific key and the time
            // step through TimestepTableIdentities. The keys generated for these rows are not
            // kept.
            AddTimeVariantRows(table, elementIDs, columnConstants, columnFields, referenceTableName, referenceTableIdentities);
            // Clearing after each element type means the table holds the rows of one type at a
            // time.
            UploadAndClearTable(table);
        }

        /// <summary>
        /// Adds time invariant rows to a given data table.
        /// </summary>
        private void AddTimeInvariantRows(DataTable dataTable,
            HmIDCollection elementIds,
            Dictionary<string, object> columnConstants,
            Dictionary<string, System.Collections.IDictionary> columnValues,
            string elementReferenceTableName = null,
            Dictionary<int, long> referenceTableIdentities = null)
        {
            // The foreign key column has the same name as the referenced table's primary key
            // column.
            var elementIdColumn = string.Empty;
            if (elementReferenceTableName != null)
            {
                elementIdColumn = SchemaDescription.Tables[elementReferenceTableName].PrimaryKeyColumnName;
            }

            // BeginLoadData suspends notifications, index maintenance and constraints until
            // EndLoadData, which the finally block always calls, even when a row throws.
            dataTable.BeginLoadData();

            try
            {
                foreach (int id in elementIds)
                {
                    var row = dataTable.NewRow();
                    if (elementReferenceTableName != null)
                    {
                        // Every id must exist in the reference map. A missing one throws
                        // KeyNotFoundException, which is not caught here and ends the whole call.
                        row[elementIdColumn] = referenceTableIdentities[id];
                    }
                    // Constants are applied first and value columns after, so a value column with
                    // the same name would replace a constant.
                    foreach (string columnName in columnConstants.Keys)
                    {
                        row[columnName] = columnConstants[columnName];
                    }
                    foreach (string columnName in columnValues.Keys)
                    {
                        // Any exception while reading or assigning one column, such as a value
                        // that does not fit the column type or a column name absent from the
                        // table, only leaves that column unset for this row.
                        try
                        {
                            // Null, NaN and empty strings are skipped, leaving DBNull, since
                            // InitializeDataSet sets no column defaults.
                            if (IsNotNull(columnValues[columnName][id]))
                            {
                                row[columnName] = columnValues[columnName][id];
                            }
                        }
                        catch
                        {
                        }
                    }
                    dataTable.Rows.Add(row);
                }
            }
            finally
            {
                dataTable.EndLoadData();
            }
        }

        /// <summary>
        /// Adds time variant rows to a given data table.
        /// </summary>
        private void AddTimeVariantRows(DataTable dataTable,
            HmIDCollection elementIds,
            Dictionary<string, object> columnConstants,
            Dictionary<string, SourceFieldManager> columnFields,
            string elementReferenceTableName, Dictionary<int, long> referenceTableIdentities)
        {

            // Each table is sized up front: 25 time steps and 400 elements reserve 10,000 rows,
            // and Math.Max keeps the capacity at 1 when either count is zero.
            Int64 startDateTimeTicks = GetStartDateTimeInTicks();
             Int32[] timeSteps = GetTimeStepsFromReader();
            var rowCapacity = Math.Max(timeSteps.Length * elementIds.Count, 1);
            // One object array is reused for every row. LoadDataRow copies its values into the new
            // row, so clearing the array for each element is enough.
            object[] rowArray = new object[dataTable.Columns.Count];
            dataTable.MinimumCapacity = rowCapacity;
            // The element reference column is named after the referenced table's primary key, as
            // in AddTimeInvariantRows.
            string elementReferenceDataColumn = SchemaDescription.Tables[elementReferenceTableName].PrimaryKeyColumnName;

            dataTable.BeginLoadData();

            try
            {
                // Rows are built one time step at a time: for each step every field's values for
                // all elements are fetched once, and then one row per element is loaded.
                for (int i = 0; i < timeSteps.Length; ++i)
                {
                    var resultsPerField = new Dictionary<string, IDictionary>();

                    foreach (var field in columnFields.Keys)
                    {
                        var fieldValues = columnFields[field].GetFieldValues(i);
                        // Status conversion is keyed on the table name and the column name
                        // together, so renaming either stops the conversion and the raw values are
                        // written.
                        if (dataTable.TableName == "ResultsPump" && field == "Status")
                        {
                            fieldValues = ConvertPumpStatusResult(fieldValues, elementIds);
                        }
                        else if (dataTable.TableName == "ResultsValve" && field == "Status")
                        {
                            fieldValues = ConvertValveStatusResult(fieldValues, elementIds);
                        }
                        resultsPerField[field] = fieldValues;
                    }

                    foreach (int id in elementIds)
                    {
                        // Cleared entries are null, which LoadDataRow replaces with the column
                        // default, so a result skipped by IsNotNull ends up as DBNull.
                        Array.Clear(rowArray, 0, rowArray.Length);

                        DataColumn dataColumn = dataTable.Columns[elementReferenceDataColumn];
                        // Every element must have a key in the reference map and every step index
                        // one in TimestepTableIdentities, or the lookup throws
                        // KeyNotFoundException.
                        rowArray[dataColumn.Ordinal] = referenceTableIdentities[id];

                        dataColumn = dataTable.Columns[SchemaDescription.Tables["ResultsTimesteps"].PrimaryKeyColumnName];
                        rowArray[dataColumn.Ordinal] = TimestepTableIdentities[i];

                        foreach (string column in columnFields.Keys)
                        {
                            dataColumn = dataTable.Columns[column];
                            var result = resultsPerField[column][id];
                            if (IsNotNull(result))
                            {
                                rowArray[dataColumn.Ordinal] = result;
                            }
                        }
                        // false leaves the new row in the Added state instead of accepting the
                        // changes.
                        dataTable.LoadDataRow(rowArray, false);
                    }
                }
            }
            finally
            {
                dataTable.EndLoadData();
            }
        }

        /// <summary>
        /// Converts the values for a Pump Status into strings, as set in EpaNetEngine.cs version 8.
        /// </summary>
        private IDictionary ConvertPumpStatusResult(IDictionary results, HmIDCollection elementIds)
        {
            // The dictionary is changed in place and returned. NaN entries stay NaN and are
            // dropped later by IsNotNull.
            foreach (int id in elementIds)
            {
                // Skip invalid, unassigned or unconnection id's.
                if (!(results[id] is Double && Double.IsNaN((Double)results[id])))
                {
                    // Obtain the different PumpControlStatus enumerations and change the string results so that we can differentiate them.
                    string convertedStatus = ((PumpResultControlStatus)results[id]).ToString();
                    //   Remove the Enum type suffix.
                    convertedStatus = convertedStatus.Substring(0, convertedStatus.LastIndexOf("Type"));
                    //   Remove the Enum name.
                    convertedStatus = convertedStatus.Remove(0, "PumpResult".Length);
                    // A member named PumpResultAbcType becomes "Abc" through the two steps above.
                    // A name without "Type" makes Substring throw.
                    results[id] = convertedStatus;
                }
            }
            return results;
        }

        /// <summary>
        /// Converts the values for a Valve Status into strings, as set in EpaNetEngine.cs version 8.
        /// </summary>
        private IDictionary ConvertValveStatusResult(IDictionary results, HmIDCollection elementIds)
        {
            // Only the values 0, 1 and 2 become text, and other integers remain numbers. NaN
            // entries are left for IsNotNull to drop, and any non-NaN value that is not a boxed
            // Int32 makes the cast throw.
            foreach (int id in elementIds)
            {
                // Skip invalid, unassigned or unconnection id's.
                if (!(results[id] is Double && Double.IsNaN((Double)results[id])))
                {
                    // Obtain the different ValveControlStatus enumerations and change the string results so that we can differentiate them.
                    switch ((Int32)results[id])
                    {
                        case 0:
                            results[id] = "Active";
                            break;
                        case 1:
                            results[id] = "Inactive";
                            break;
                        case 2:
                            results[id] = "Closed";
                            break;
                    }
                }
            }
            return results;
        }

        /// <summary>
        /// Checks whether or not a given result is to be included in the uploaded tables.
        /// </summary>
        private Boolean IsNotNull(Object input)
        {
			// A value is dropped when it is null, a NaN double or an empty string. Zero and false
			// are kept, so only missing results leave a column unset.
			if (input == null)
			{
                return false;
			}
            if (input is Double && Double.IsNaN((Double)input))
			{
                return false;
			}
            if (input is string && (string)input == string.Empty)
			{
                return false;
			}
            return true;
        }

        /// <summary>
        /// Controls running a given database transaction function with or without rollbacks.
        /// Input delegate function is currently of type DatabaseTransactionFunction (see delegate statement)
        /// </summary>
        private Boolean CommitOrRollbackTransaction(DatabaseTransactionFunction transactionFunction, string functionDescription)
        {
            // Starts false, so an exception thrown inside the work function leaves the result
            // false for the finally block.
            Boolean success = false;

			if (EnableRollbacks)
			{
				if (Logger != null)
				{
					Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Verbose,
						"Initiating transaction with rollback enabled: " + functionDescription);
					Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Warning,
						"External queries to this database may be delayed until the transaction is complete.");
				}

				// The scope is Required, so it joins any ambient transaction, and a zero timeout
				// sets no time limit. A connection opened inside the scope enlists in it by
				// default.
				using (var ts = new TransactionScope(TransactionScopeOption.Required, TimeSpan.Zero))
				{
					// Connection is reassigned here so that the work function, which reads the
					// property, uses this enlisted connection; the using block disposes it at the
					// end.
					using (Connection = new SqlConnection(DatabaseHelper.ConnectionStringBuilder.ConnectionString))
					{
						Connection.Open();
						try
						{
							success = transactionFunction.Invoke();
						}
						catch (SqlException e) when (e.Number == 8501)
						{
							// Error 8501, which the message below ties to MSDTC not being
							// configured, is caught and reported. success stays false, so the
							// scope is not completed and false is returned. Any other exception
							// passes on after the finally block runs.
							if (Logger != null)
							{
								Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Error,
									"Unable to support database rollback because Microsoft Distributed Transaction Coordinator (MSDTC) is not configured on the database server. " 
									+ "Either disable rollbacks or enable MSDTC on the database server (see Microsoft documentation)."
								);
							}
						}
						finally
						{
							// Complete is called only on success. Leaving the using block without
							// it rolls back everything done on the connection.
							if (success)
							{
								ts.Complete();
								if (Logger != null)
								{
									Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Verbose,
										"Successfully completed transaction: " + functionDescription);
								}
							}
							else if (Logger != null)
							{
								Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Error,
									"Error occured during transaction: " + functionDescription + ". Transaction will be rolled back.");
							}
						}
					}
				}
			}
			else
            {
				if (Logger != null)
				{
					Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Verbose,
						"Initiating transaction with rollback disabled: " + functionDescription);
				}
				// Without a transaction each statement commits as it runs, so a failure part way
				// leaves the earlier writes in place. Exceptions propagate with no log message
				// from this method.
				using (Connection = new SqlConnection(DatabaseHelper.ConnectionStringBuilder.ConnectionString))
                {
                    Connection.Open();
                    success = transactionFunction.Invoke();
                }

                if (success)
                {
                    if (Logger != null)
                    {
                        Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Verbose,
                            "Successfully completed transaction: " + functionDescription);
                    }
                }
                else if (Logger != null)
                {
                    Logger.WriteMessage(Support.OOP.Logging.OutputLevel.Error,
                        "Error occurred during transaction: " + functionDescription + ". Rollback has not been enabled. The database may be left in an incomplete state.");
                }
            }

            return success;
        }
		#endregion Private Helper Methods

		#region Properties

		/// <summary>
		/// Set by GetScenarioTimes and written to the Uploads row by ShouldStartUpload.
		/// </summary>
		private DateTime ScenarioStartDateTime { get; set; }
		private DateTime ScenarioStopDateTime { get; set; }
		private string UploadLabel { get; set; }
        /// <summary>
        /// Key of this run's Uploads row. It is written to the Elements and ResultsTimesteps rows
        /// and used by CompleteUpload and WritePipeElements to update that row.
        /// </summary>
        private Int64 UploadID { get; set; }

        private IScenario ActiveScenario { get; set; }
        /// <summary>
        /// Id of the active scenario's EpaNetEngine calculation options, set in
        /// WriteDatabaseResults.
        /// </summary>
        private Int32 CalcOptionsID { get; set; }
        private EpaNetEngine_CalculationTypeEnum CalculationType { get; set; }

        /// <summary>
        /// Maps a time step's index in the reader's time step array to its ResultsTimesteps key.
        /// </summary>
        private Dictionary<Int32, Int64> TimestepTableIdentities { get; set; }
        /// <summary>
        /// Maps model element id to the element's Elements key, across every element type written
        /// by WriteAllElements.
        /// </summary>
        private Dictionary<Int32, Int64> ElementTableIdentities { get; set; }

        /// <summary>
        /// Each of these maps a model element id to the key of its row in the matching table, and
        /// is filled before the tables that reference it are written.
        /// </summary>
        private Dictionary<Int32, Int64> PointTableIdentities { get; set; }
        private Dictionary<Int32, Int64> JunctionTableIdentities { get; set; }
        private Dictionary<Int32, Int64> HydrantTableIdentities { get; set; }
        private Dictionary<Int32, Int64> ReservoirTableIdentities { get; set; }
        private Dictionary<Int32, Int64> TankTableIdentities { get; set; }
        private Dictionary<Int32, Int64> PumpTableIdentities { get; set; }
        private Dictionary<Int32, Int64> ValveTableIdentities { get; set; }
        private Dictionary<Int32, Int64> IsolationValveTableIdentities { get; set; }
        private Dictionary<Int32, Int64> PipeTableIdentities { get; set; }

        /// <summary>
        /// Set in BeforeDoDataExchange. Table names and primary-key column names all come from it.
        /// </summary>
        private DatabaseSchemaDescription SchemaDescription { get; set; }

        /// <summary>
        /// Read from the command line in BeforeDoDataExchange. It chooses between the
        /// TransactionScope path and the plain-connection path of CommitOrRollbackTransaction.
        /// </summary>
        private Boolean EnableRollbacks { get; set; }
        /// <summary>
        /// When set, these flags pick Int32 over Int64 and float over double for columns whose
        /// schema type allows either.
        /// </summary>
        private Boolean IntegerPrecision { get; set; }
        private Boolean SinglePrecision { get; set; }

        /// <summary>
        /// Shared by all database calls. Each using block that assigns it also disposes it, so it
        /// can only be used inside those blocks.
        /// </summary>
        private SqlConnection Connection { get; set; }

        #endregion
        #endregion
    }
}
