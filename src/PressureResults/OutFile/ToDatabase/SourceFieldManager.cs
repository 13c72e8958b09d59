/*
 * Wraps one domain field for a set of elements so that its values can be read either as input
 * values or as results at a given time step. The constructor resolves the field from the element
 * type's manager and, when asked, sets its working unit to the presentation display unit. On
 * request it also records that unit in the Units table of an output DataSet, at most once per
 * table and column. The active scenario ID is captured once at construction and used for every
 * time-step read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using Syrofen.Domain;
using Syrofen.Support.Support;
using Syrofen.Support.Units;

namespace Syrofen.DataIntegration.Water.PressureResults.OutFile.ToDatabase
{
    class SourceFieldManager
    {
        private IDomainDataSet m_domainDataSet = null;
        private IPresentationUnitsManager m_presentationUnits = null;
        private IField m_field = null;
        private IDomainElementType m_fieldElementType = null;
        private HmIDCollection m_elementIDs = null;
        private Dictionary<int, double[]> m_elementResults = null;
        /// <summary>
        /// Holds -1 only until the constructor copies the active scenario ID. Later scenario
        /// changes are not picked up.
        /// </summary>
        private int m_activeScenarioID = -1;

        private IDomainDataSet DomainDataSet
        {
            get { return m_domainDataSet; }
            set { m_domainDataSet = value; }
        }

        private IPresentationUnitsManager PresentationUnits
        {
            get { return m_presentationUnits; }
            set { m_presentationUnits = value; }
        }

        private IField Field
        {
            get { return m_field; }
            set { m_field = value; }
        }

        private IDomainElementType FieldElementType
        {
            get { return m_fieldElementType; }
            set { m_fieldElementType = value; }
        }

        private HmIDCollection ElementIds
        {
            get { return m_elementIDs; }
            set { m_elementIDs = value; }
        }

        private Dictionary<int, double[]> ElementResults
        {
            get { return m_elementResults; }
            set { m_elementResults = value; }
        }

        private int ActiveScenarioID
        {
            get { return m_activeScenarioID; }
            set { m_activeScenarioID = value; }
        } 



        /// <summary>
        /// fieldCategoryName must be string.Empty, not null, to select the one-argument input-field
        /// lookup. When wantsUploadProcessing is true, outputDataSet must contain a Units table.
        /// </summary>
        public SourceFieldManager( IDomainDataSet domainDataSet, 
                                   IDomainElementType  elementType,
                                   HmIDCollection  elementIDs, 
                                   Boolean  isResultField, 
                                   Boolean  unitized, 
                                   String   fieldName, 
                                   String   fieldCategoryName,
                                   Boolean  wantsUploadProcessing = false,
                                   Int64    uploadID = -1, 
                                   string   targetTableName = "",
                                   string   targetColumn = "",  
                                   DataSet  outputDataSet = null)
        {
            DomainDataSet       = domainDataSet;
            // DomainDataSet must be assigned first, since this line and the next read from it.
            ActiveScenarioID    = DomainDataSet.ScenarioManager.ActiveScenarioID;
            
            // This is an explicit cast, so a data set that does not implement
            // IDomainDataSetUnitPresentation throws InvalidCastException. PresentationUnits must
            // be set before SetField, whose unitized branch reads it.
            PresentationUnits   = ((IDomainDataSetUnitPresentation)DomainDataSet).PresentationUnitManager;
            
            FieldElementType    = elementType;
            SetField(elementType, isResultField, unitized, fieldName, fieldCategoryName);
            
            ElementIds          = elementIDs;

            // Runs after SetField because AddUnitsRow reads the unit from m_field.
            if (wantsUploadProcessing)
            {
                AddUnitsRow(uploadID, targetTableName, targetColumn, outputDataSet);
            }
        }
        

        /// <summary>
        /// Result fields are looked up by name and category. Input fields use the one-argument
        /// lookup only when the category is exactly string.Empty; a null category goes to the
        /// two-argument lookup.
        /// </summary>
        private void SetField(IDomainElementType  elementType,
                              Boolean isResult, 
                              Boolean isUnitized, 
                              String fieldName, 
                              String fieldCategoryName)
        {
            IDomainElementManager elementManager = DomainDataSet.DomainElementManager(elementType.Id);

            if (isResult)
            {
                  m_field = elementManager.ResultField(fieldName, fieldCategoryName);
            }
            else if (fieldCategoryName == string.Empty)
            {
                  m_field = elementManager.DomainElementField(fieldName);
            }
            else
            {
                
                m_field = elementManager.DomainElementField(fieldName, fieldCategoryName);
            }

            // Sets the working unit to the index of the display unit for the field's numeric
            // formatter, the same unit AddUnitsRow records. Both casts require the field to
            // implement IUnitizedField and IDomainField.
            if (isUnitized)
            {
                ((IUnitizedField)Field).WorkingUnitIndex = UnitConversionManager.Current.UnitIndexFor(PresentationUnits.GetDisplayUnitFor(( m_field as IDomainField).FieldType.NumericFormatterName));
            }
        }



        public IDictionary GetFieldValues()
        {
            return Field.GetValues(ElementIds);
        }

        public IDictionary GetFieldValues(int timestep)
        {
            // Works only for fields implementing IResultTimeVariantField, otherwise the cast
            // throws. It reads the scenario captured at construction.
            return ((IResultTimeVariantField)m_field).GetValuesForElementIDs(ElementIds, ActiveScenarioID, timestep);
        }

        private void AddUnitsRow( long uploadID, 
                                  string tableName, 
                                  string columnName, 
                                  DataSet outputDataSet)
        {
            DataTable units = outputDataSet.Tables[ExpectedTables.Units];
            // EscapeFilterValue doubles any quote so the names stay inside the filter's string
            // literals; for example, a'b becomes a''b.
            DataRow[] selectedUnits = units.Select("TableName = '" + EscapeFilterValue(tableName) + "' AND ColumnName = '" + EscapeFilterValue(columnName) + "'");

            if (selectedUnits.Length > 0)
            {
                // Keeps one units row per table and column pair. A later call for the same pair
                // adds nothing, so the first uploadID and unit stay.
                return;
            }

            DataRow newUnitRow = units.NewRow();
            newUnitRow[ExpectedColumns.Units_UploadForeignKey] = uploadID;
            newUnitRow[ExpectedColumns.Units_TableName       ] = tableName;
            newUnitRow[ExpectedColumns.Units_ColumnName      ] = columnName;
            // Stored as the display unit's text.
            newUnitRow[ExpectedColumns.Units_Units           ] = PresentationUnits.GetDisplayUnitFor((m_field as IDomainField).FieldType.NumericFormatterName).ToString();

            units.Rows.Add(newUnitRow);
        }

        private static string EscapeFilterValue(string value)
        {
            // Null passes through as null, which string concatenation in the filter turns into an
            // empty string.
            return value == null ? null : value.Replace("'", "''");
        }
    } // End class   
}
