// Stand-in for the host program's model layer interfaces (Syrofen.Domain and
// Syrofen.Domain.ModelingObjects.Water). The host program is not rebuilt: these are the members
// the upload calls, implemented over a model's SQLite file in ModelDataSet.cs.
using System.Collections;
using System.Collections.Generic;

namespace Syrofen.Domain
{
    /// <summary>
    /// Element IDs in ascending order.
    /// </summary>
    public class HmIDCollection : IEnumerable
    {
        private readonly List<int> m_ids;

        public HmIDCollection(IEnumerable<int> ids)
        {
            m_ids = new List<int>(ids);
        }

        public int Count
        {
            get { return m_ids.Count; }
        }

        public int[] ToArray()
        {
            return m_ids.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return m_ids.GetEnumerator();
        }
    }

    public interface IField
    {
        object GetValue(int id);
        IDictionary GetValues();
        IDictionary GetValues(HmIDCollection ids);
    }

    public interface IUnitizedField
    {
        /// <summary>
        /// The unit values are returned in, by its index in the unit table; -1 for the stored unit.
        /// </summary>
        int WorkingUnitIndex { get; set; }
    }

    public interface IFieldType
    {
        string NumericFormatterName { get; }
    }

    public interface IDomainField
    {
        IFieldType FieldType { get; }
    }

    public interface IResultTimeVariantField
    {
        IDictionary GetValuesForElementIDs(HmIDCollection ids, int scenarioID, int timeStepIndex);
    }

    public interface IModelingElement
    {
        int Id { get; }
        string Notes { get; }
    }

    public interface IScenario
    {
        int CalculationOptionsID(string numericalEngineName);
    }

    public interface ICalculationOptionsManager
    {
        IField CalculationOptionsField(string fieldName);
    }

    public interface IModelingElementManager
    {
        IField ModelingElementField(string fieldName);
    }

    public interface IScenarioManager : IModelingElementManager
    {
        int ActiveScenarioID { get; set; }
        object Element(int id);
        ICalculationOptionsManager CalculationOptionsManager(string numericalEngineName);
        IField ResultField(string fieldName);
    }

    public interface IDomainElementManager : IModelingElementManager
    {
        HmIDCollection ElementIDs();
        IField DomainElementField(string fieldName);
        IField DomainElementField(string fieldName, string fieldCategoryName);
        IField ResultField(string fieldName, string fieldCategoryName);
    }

    public interface IDomainElementType
    {
        int Id { get; }
        string Label { get; }
    }

    public interface IDomainDataSetType
    {
        IDomainElementType DomainElementType(int typeID);
    }

    public interface INumericalEngine
    {
        object ResultDataConnection { get; }
    }

    public interface IPresentationUnitsManager
    {
        string GetDisplayUnitFor(string numericFormatterName);
    }

    public interface IDomainDataSetUnitPresentation
    {
        IPresentationUnitsManager PresentationUnitManager { get; }
    }

    public interface IDomainDataSet
    {
        IScenarioManager ScenarioManager { get; }
        IDomainElementManager DomainElementManager(int typeID);
        IDomainElementManager SupportElementManager(int typeID);
        IDomainDataSetType DomainDataSetType();
        INumericalEngine NumericalEngine(string name);
    }
}

namespace Syrofen.Domain.ModelingObjects.Water
{
    /// <summary>
    /// Element type IDs, as the model's ElementTypes table holds them.
    /// </summary>
    public enum DomainElementType
    {
        PIPE = 1,
        JUNCTION_NODE = 2,
        HYDRANT = 3,
        TANK = 4,
        RESERVOIR = 5,
        PRV = 6,
        FCV = 7,
        TCV = 8,
        PBV = 9,
        PSV = 10,
        GPV = 11,
        PUMPIMPELLERTYPE1 = 12,
        PUMPTYPE1 = 13,
        ISOLATION_VALVE = 14,
        ZONE = 15,
        PUMP_STATION = 16
    }

    public enum OperatingRangeTypeEnum
    {
        Elevation = 0,
        Level = 1,
        HGL = 2
    }

    /// <summary>
    /// A pump's calculated status, with the codes of the results file's pump statuses.
    /// </summary>
    public enum PumpResultControlStatus
    {
        PumpResultCannotDeliverFlowType = 1,
        PumpResultCannotDeliverHeadType = 2,
        PumpResultOffType = 3,
        PumpResultOnType = 4
    }
}
