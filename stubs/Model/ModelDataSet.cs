// Stand-in for the host program's model data source (Syrofen.Framework.Manager,
// Syrofen.Calculations.Pressure.Domain). The host program is not rebuilt: a model is its
// <m>.wtg.sqlite file, read with Microsoft.Data.Sqlite, laid out as
//   ElementTypes(TypeID, Label)        Elements(ElementID, TypeID, Label)
//   Scenarios(ScenarioID, Label, Notes, CalculationOptionsID)
//   Fields(FieldName, DataType, Formatter, StorageUnit, ResultSource)
//   FieldValues(FieldName, ID, Value)
// DataType is double, int (enum codes too), bool or string. FieldValues holds element fields by
// element ID, calculation options by calculation options ID and scenario summary results by
// scenario ID. A field with a ResultSource is a time-variant result read from the scenario's
// <m>.wtg_1_<scenario>.out through the pressure results reader (see ResultSourceValue).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

using Microsoft.Data.Sqlite;

using Syrofen.Calculations.Pressure.Domain;
using Syrofen.Calculations.Pressure.ResultsReader;
using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects.Water;
using Syrofen.Support.Storage;
using Syrofen.Support.Units;

namespace Syrofen.Framework.Manager
{
    public enum ConnectionProperty
    {
        ConnectionType,
        ConnectionString
    }

    public enum ConnectionType
    {
        Private,
        Shared
    }

    public class PresentationUnitsManager : IPresentationUnitsManager
    {
        private readonly NumericPresentationManager m_numericPresentationManager;

        public PresentationUnitsManager(NumericPresentationManager numericPresentationManager)
        {
            m_numericPresentationManager = numericPresentationManager;
        }

        public string GetDisplayUnitFor(string numericFormatterName)
        {
            string unit;
            if (numericFormatterName == null || !m_numericPresentationManager.DisplayUnits.TryGetValue(numericFormatterName, out unit))
                throw new KeyNotFoundException("The project has no numeric formatter '" + numericFormatterName + "'.");
            return unit;
        }
    }

    public class IdahoDataSource : IDisposable
    {
        private readonly IPresentationUnitsManager m_presentationUnits;
        private readonly Dictionary<ConnectionProperty, object> m_properties = new Dictionary<ConnectionProperty, object>();
        private SqliteConnection m_connection;

        public IdahoDataSource(IPresentationUnitsManager presentationUnits)
        {
            m_presentationUnits = presentationUnits;
        }

        public IDomainDataSet IdahoDomainDataSet { get; private set; }

        public void SetConnectionProperty(ConnectionProperty property, object value)
        {
            m_properties[property] = value;
        }

        public void Open()
        {
            string fileName = (string)m_properties[ConnectionProperty.ConnectionString];
            if (!File.Exists(fileName))
                return;

            m_connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = fileName, Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
            m_connection.Open();
            string wtgFileName = fileName.EndsWith(".sqlite", StringComparison.Ordinal) ? fileName.Substring(0, fileName.Length - ".sqlite".Length) : fileName;
            IdahoDomainDataSet = new ModelDataSet(m_connection, wtgFileName, m_presentationUnits);
        }

        public bool IsOpen()
        {
            return m_connection != null;
        }

        public void Close()
        {
            if (m_connection != null)
                m_connection.Close();
        }

        public void Dispose()
        {
            if (m_connection != null)
                m_connection.Dispose();
            m_connection = null;
        }
    }

    internal class ModelDataSet : IDomainDataSet, IDomainDataSetUnitPresentation, IDomainDataSetType, INumericalEngine, IScenarioManager, ICalculationOptionsManager
    {
        private readonly WaterResultDataConnection m_results;

        internal ModelDataSet(SqliteConnection connection, string wtgFileName, IPresentationUnitsManager presentationUnits)
        {
            Connection = connection;
            PresentationUnitManager = presentationUnits;
            m_results = new WaterResultDataConnection(wtgFileName);
        }

        internal SqliteConnection Connection { get; private set; }

        public IPresentationUnitsManager PresentationUnitManager { get; private set; }

        public IScenarioManager ScenarioManager { get { return this; } }
        public IDomainDataSetType DomainDataSetType() { return this; }
        public INumericalEngine NumericalEngine(string name) { return this; }
        public object ResultDataConnection { get { return m_results; } }
        public IDomainElementManager DomainElementManager(int typeID) { return new ElementManager(this, typeID); }
        public IDomainElementManager SupportElementManager(int typeID) { return new ElementManager(this, typeID); }

        public IDomainElementType DomainElementType(int typeID)
        {
            string label = (string)Scalar("SELECT Label FROM ElementTypes WHERE TypeID = $id", typeID);
            if (label == null)
                throw new KeyNotFoundException("The model has no element type " + typeID + ".");
            return new ElementTypeInfo { Id = typeID, Label = label };
        }

        public int ActiveScenarioID { get; set; }

        public object Element(int id)
        {
            using (SqliteCommand command = Command("SELECT Notes, CalculationOptionsID FROM Scenarios WHERE ScenarioID = $id", id))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read())
                    throw new KeyNotFoundException("The model has no scenario " + id + ".");
                return new Scenario { Id = id, Notes = reader.IsDBNull(0) ? string.Empty : reader.GetString(0), OptionsID = reader.GetInt32(1) };
            }
        }

        public IField ModelingElementField(string fieldName)
        {
            return new Field(this, fieldName, "SELECT ScenarioID, Label FROM Scenarios", -1);
        }

        public ICalculationOptionsManager CalculationOptionsManager(string numericalEngineName) { return this; }
        public IField CalculationOptionsField(string fieldName) { return new Field(this, fieldName, null, -1); }
        public IField ResultField(string fieldName) { return new Field(this, fieldName, null, -1); }

        internal WaterResultDataConnection Results { get { return m_results; } }

        internal object Scalar(string sql, object id)
        {
            using (SqliteCommand command = Command(sql, id))
            {
                object value = command.ExecuteScalar();
                return value is DBNull ? null : value;
            }
        }

        internal SqliteCommand Command(string sql, object id)
        {
            SqliteCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            command.Parameters.AddWithValue("$id", id);
            return command;
        }

        private class ElementTypeInfo : IDomainElementType
        {
            public int Id { get; set; }
            public string Label { get; set; }
        }

        private class Scenario : IScenario, IModelingElement
        {
            public int Id { get; set; }
            public string Notes { get; set; }
            public int OptionsID { get; set; }
            public int CalculationOptionsID(string numericalEngineName) { return OptionsID; }
        }
    }

    internal class ElementManager : IDomainElementManager
    {
        private readonly ModelDataSet m_dataSet;
        private readonly int m_typeID;

        internal ElementManager(ModelDataSet dataSet, int typeID)
        {
            m_dataSet = dataSet;
            m_typeID = typeID;
        }

        public HmIDCollection ElementIDs()
        {
            List<int> ids = new List<int>();
            using (SqliteCommand command = m_dataSet.Command("SELECT ElementID FROM Elements WHERE TypeID = $id ORDER BY ElementID", m_typeID))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                    ids.Add(reader.GetInt32(0));
            }
            return new HmIDCollection(ids);
        }

        /// <summary>
        /// Label comes from the Elements table; other fields from FieldValues.
        /// </summary>
        public IField ModelingElementField(string fieldName)
        {
            return DomainElementField(fieldName);
        }

        public IField DomainElementField(string fieldName)
        {
            string labels = fieldName == "Label" ? "SELECT ElementID, Label FROM Elements WHERE TypeID = $id" : null;
            return new Field(m_dataSet, fieldName, labels, m_typeID);
        }

        public IField DomainElementField(string fieldName, string fieldCategoryName) { return DomainElementField(fieldName); }
        public IField ResultField(string fieldName, string fieldCategoryName) { return DomainElementField(fieldName); }
    }

    /// <summary>
    /// One field of the model. Values come boxed as their DataType; with a working unit set,
    /// unitized values are converted from the field's stored unit.
    /// </summary>
    internal class Field : IField, IUnitizedField, IDomainField, IFieldType, IResultTimeVariantField
    {
        private readonly ModelDataSet m_dataSet;
        private readonly string m_fieldName;
        private readonly string m_labelQuery;
        private readonly int m_typeID;
        private readonly string m_dataType = "string";
        private readonly string m_storageUnit;
        private readonly string m_resultSource;

        internal Field(ModelDataSet dataSet, string fieldName, string labelQuery, int typeID)
        {
            m_dataSet = dataSet;
            m_fieldName = fieldName;
            m_labelQuery = labelQuery;
            m_typeID = typeID;
            WorkingUnitIndex = -1;
            if (labelQuery != null)
                return;

            using (SqliteCommand command = dataSet.Command("SELECT DataType, Formatter, StorageUnit, ResultSource FROM Fields WHERE FieldName = $id", fieldName))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                if (!reader.Read())
                    throw new KeyNotFoundException("The model has no field '" + fieldName + "'.");
                m_dataType = reader.GetString(0);
                NumericFormatterName = reader.IsDBNull(1) ? null : reader.GetString(1);
                m_storageUnit = reader.IsDBNull(2) ? null : reader.GetString(2);
                m_resultSource = reader.IsDBNull(3) ? null : reader.GetString(3);
            }
        }

        public int WorkingUnitIndex { get; set; }
        public IFieldType FieldType { get { return this; } }
        public string NumericFormatterName { get; private set; }

        public object GetValue(int id)
        {
            return GetValues()[id];
        }

        /// <summary>
        /// Every stored value of the field (of the manager's element type, for element fields).
        /// </summary>
        public IDictionary GetValues()
        {
            Dictionary<int, object> values = new Dictionary<int, object>();
            string sql = m_labelQuery ?? (m_typeID < 0
                ? "SELECT ID, Value FROM FieldValues WHERE FieldName = $field"
                : "SELECT v.ID, v.Value FROM FieldValues v JOIN Elements e ON e.ElementID = v.ID WHERE v.FieldName = $field AND e.TypeID = $id");
            using (SqliteCommand command = m_dataSet.Command(sql, m_typeID))
            {
                command.Parameters.AddWithValue("$field", m_fieldName);
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        values[reader.GetInt32(0)] = reader.IsDBNull(1) ? null : Box(reader.GetValue(1));
                }
            }
            return values;
        }

        /// <summary>
        /// The value of each ID; null where the model holds none.
        /// </summary>
        public IDictionary GetValues(HmIDCollection ids)
        {
            IDictionary all = GetValues();
            Dictionary<int, object> values = new Dictionary<int, object>();
            foreach (int id in ids)
                values[id] = all[id];
            return values;
        }

        public IDictionary GetValuesForElementIDs(HmIDCollection ids, int scenarioID, int timeStepIndex)
        {
            PressureResultsReader reader = m_dataSet.Results.Reader(scenarioID);
            int timeInSeconds = reader.TimeSteps[timeStepIndex];
            Dictionary<int, object> values = new Dictionary<int, object>();
            foreach (int id in ids)
            {
                object value = ResultSourceValue(reader, id.ToString(CultureInfo.InvariantCulture), timeInSeconds);
                values[id] = value is double ? Convert((double)value) : value;
            }
            return values;
        }

        /// <summary>
        /// The result of an element at a report time; NaN for an element the file lacks. Pump
        /// statuses become PumpResultControlStatus codes and valve statuses 0 active, 1 inactive
        /// (open) or 2 closed.
        /// </summary>
        private object ResultSourceValue(PressureResultsReader reader, string id, int time)
        {
            bool node = reader.NodeIDExists(id);
            bool link = reader.LinkIDExists(id);
            switch (m_resultSource)
            {
                case "NodePressure": return node ? reader.GetPressure(id, time) : double.NaN;
                case "NodeHead": return node ? reader.GetHydraulicGrade(id, time) : double.NaN;
                case "NodeDemand": return node ? reader.GetDemand(id, time) : double.NaN;
                case "Quality": return node ? reader.GetWaterQuality(id, time) : link ? reader.GetAverageWaterQuality(id, time) : double.NaN;
                case "TankLevel": return node ? reader.GetHydraulicGrade(id, time) - reader.GetElevationForNode(id) : double.NaN;
                case "TankPercentFull": return node ? PercentFull(reader, id, time) : double.NaN;
                case "LinkFlow": return link ? reader.GetFlow(id, time) : double.NaN;
                case "LinkVelocity": return link ? reader.GetVelocity(id, time) : double.NaN;
                case "LinkHeadloss": return link ? reader.GetHeadloss(id, time) : double.NaN;
                case "LinkSetting": return link ? reader.GetSetting(id, time) : double.NaN;
                case "PumpHead": return link ? reader.GetHydraulicGrade(reader.GetTailNodeID(id), time) - reader.GetHydraulicGrade(reader.GetHeadNodeID(id), time) : double.NaN;
                case "PumpStatus": return link ? (object)PumpStatus(reader.GetStatus(id, time)) : double.NaN;
                case "ValveStatus": return link ? (object)ValveStatus(reader.GetStatus(id, time)) : double.NaN;
                default: throw new InvalidOperationException("Field '" + m_fieldName + "' is not a time-variant result.");
            }
        }

        private double PercentFull(PressureResultsReader reader, string id, int time)
        {
            double level = reader.GetHydraulicGrade(id, time) - reader.GetElevationForNode(id);
            double minimum = System.Convert.ToDouble(m_dataSet.Scalar("SELECT Value FROM FieldValues WHERE FieldName = 'Physical_TankMinimumLevel' AND ID = $id", int.Parse(id, CultureInfo.InvariantCulture)));
            double maximum = System.Convert.ToDouble(m_dataSet.Scalar("SELECT Value FROM FieldValues WHERE FieldName = 'Physical_TankMaximumLevel' AND ID = $id", int.Parse(id, CultureInfo.InvariantCulture)));
            return 100.0 * (level - minimum) / (maximum - minimum);
        }

        private static int PumpStatus(double code)
        {
            if (code == 0.0)
                return (int)PumpResultControlStatus.PumpResultCannotDeliverHeadType;
            if (code == 5.0)
                return (int)PumpResultControlStatus.PumpResultCannotDeliverFlowType;
            return code >= 3.0 ? (int)PumpResultControlStatus.PumpResultOnType : (int)PumpResultControlStatus.PumpResultOffType;
        }

        private static int ValveStatus(double code)
        {
            if (code == 4.0)
                return 0;
            return code >= 3.0 ? 1 : 2;
        }

        private object Box(object stored)
        {
            switch (m_dataType)
            {
                case "double": return Convert(System.Convert.ToDouble(stored, CultureInfo.InvariantCulture));
                case "int": return System.Convert.ToInt32(stored, CultureInfo.InvariantCulture);
                case "bool": return System.Convert.ToInt64(stored, CultureInfo.InvariantCulture) != 0;
                default: return System.Convert.ToString(stored, CultureInfo.InvariantCulture);
            }
        }

        private double Convert(double value)
        {
            if (WorkingUnitIndex < 0 || m_storageUnit == null || double.IsNaN(value))
                return value;
            return UnitConversionManager.Current.Convert(value, m_storageUnit, WorkingUnitIndex);
        }
    }
}

namespace Syrofen.Calculations.Pressure.Domain
{
    /// <summary>
    /// The results of a model's scenarios: the <m>.wtg_1_<scenario>.out file beside the model.
    /// </summary>
    public class WaterResultDataConnection
    {
        private readonly string m_wtgFileName;
        private readonly Dictionary<int, PressureResultsReader> m_readers = new Dictionary<int, PressureResultsReader>();

        public WaterResultDataConnection(string wtgFileName)
        {
            m_wtgFileName = wtgFileName;
        }

        public bool HasResults(int scenarioID)
        {
            return File.Exists(ResultsFileName(scenarioID));
        }

        public void Close(int scenarioID)
        {
            PressureResultsReader reader;
            if (m_readers.TryGetValue(scenarioID, out reader))
            {
                reader.Close();
                m_readers.Remove(scenarioID);
            }
        }

        internal PressureResultsReader Reader(int scenarioID)
        {
            PressureResultsReader reader;
            if (!m_readers.TryGetValue(scenarioID, out reader))
            {
                reader = new PressureResultsReader();
                reader.Open(ResultsFileName(scenarioID));
                m_readers[scenarioID] = reader;
            }
            return reader;
        }

        private string ResultsFileName(int scenarioID)
        {
            return m_wtgFileName + string.Format(CultureInfo.InvariantCulture, "_1_{0}.out", scenarioID);
        }
    }
}
