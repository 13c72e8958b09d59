namespace Syrofen.DataIntegration.Water.WrapperClasses
{
    /// <summary>
    /// The calculation type of the EPANET engine's calculation options, stored as its code.
    /// </summary>
    public enum EpaNetEngine_CalculationTypeEnum
    {
        HydraulicsOnlyType = 0,
        AgeType = 1,
        ConstituentType = 2,
        TraceType = 3,
        AllQStatisticsType = 4
    }

    /// <summary>
    /// The friction method of the EPANET engine's calculation options, stored as its code.
    /// </summary>
    public enum EpaNetEngine_FrictionMethodEnum
    {
        HazenWilliamsType = 0,
        DarcyWeisbachType = 1,
        MannignsNType = 2,
        ModHWCType = 3
    }

    /// <summary>
    /// Whether the reporting time step overrides the hydraulic one, stored as its code.
    /// </summary>
    public enum EpaNetEngine_OverrideReportingTimeStepEnum
    {
        HydraulicTimeStepType = 0,
        OverrideType = 1
    }
}
