/*
 * Names the tables and columns of the results database as string constants, so callers refer to
 * them from one place instead of repeating literals. ExpectedTables holds table names.
 * ExpectedColumns holds column names, each prefixed with its table. A foreign-key column carries
 * the same name as the primary key it points to; for example, Units_UploadForeignKey and
 * Upload_PrimaryKey are both UploadsKey. SourceFieldManager uses the Units table and its
 * UploadsKey, TableName, ColumnName and Units columns.
 */
using System;

namespace Syrofen.DataIntegration.Water.PressureResults.OutFile.ToDatabase
{
    /// <summary>
    /// Each value here equals its constant's own name, so a table rename changes only the string
    /// and leaves callers untouched.
    /// </summary>
    public class ExpectedTables
    {
        public const String SchemaInfo = "SchemaInfo";
        
        /// <summary>
        /// AddUnitsRow finds the Units table through this constant. A DataSet lacking a table of
        /// this name gives null from Tables[...], and the Select that follows throws.
        /// </summary>
        public const String Uploads     = "Uploads";
        public const String Units       = "Units";

        /// <summary>
        /// The element tables form two levels. ElementsPoint and ElementsPipe point to Elements
        /// through ElementsKey. The junction, hydrant, reservoir, tank, pump, valve and isolation
        /// valve tables point to ElementsPoint through ElementsPointKey.
        /// </summary>
        public const String Elements              = "Elements";
        public const String ElementsPoint         = "ElementsPoint";
        public const String ElementsJunction      = "ElementsJunction";
        public const String ElementsHydrant       = "ElementsHydrant";
        public const String ElementsReservoir     = "ElementsReservoir";
        public const String ElementsTank          = "ElementsTank";
        public const String ElementsPump          = "ElementsPump";
        public const String ElementsValve         = "ElementsValve";
        public const String ElementsIsolationValve= "ElementsIsolationValve";
        public const String ElementsPipe          = "ElementsPipe";
        
        /// <summary>
        /// Each results table except ResultsTimesteps pairs with the Elements table of the same
        /// suffix, such as ResultsJunction with ElementsJunction. The link is a key column named
        /// after that Elements table's primary key.
        /// </summary>
        public const String ResultsTimesteps   = "ResultsTimesteps";
        public const String ResultsJunction    = "ResultsJunction";
        public const String ResultsHydrant     = "ResultsHydrant";
        public const String ResultsReservoir   = "ResultsReservoir";
        public const String ResultsTank        = "ResultsTank";
        public const String ResultsPump        = "ResultsPump";
        public const String ResultsValve       = "ResultsValve";
        public const String ResultsPipe        = "ResultsPipe";
    }

    /// <summary>
    /// Constants are named Table_Column. Values repeat across tables, such as UploadsKey,
    /// ElementsPointKey, Diameter, HGL and Age, so the prefix, not the value, tells which table a
    /// constant belongs to.
    /// </summary>
    public class ExpectedColumns
    {           
        public const String SchemaInfo_PrimaryKey      = "SchemaInfoKey";
        public const String SchemaInfo_SchemaVersion   = "SchemaVersion";

        /// <summary>
        /// Units_UploadForeignKey and Elements_UploadForeignKey carry this same UploadsKey name.
        /// </summary>
        public const String Upload_PrimaryKey              = "UploadsKey";
        public const String Upload_UploadLabel             = "UploadLabel";
        public const String Upload_ScenarioLabel           = "ScenarioLabel";
        public const String Upload_ScenarioStartDatetime   = "ScenarioStartDatetime";
        public const String Upload_ScenarioStopDatetime    = "ScenarioStopDatetime";
        public const String Upload_CalculationType         = "CalculationType";
        public const String Upload_CalculationStatus       = "CalculationStatus";
        public const String Upload_ResultsBalanced         = "ResultsBalanced";
        public const String Upload_FlowSupplied            = "FlowSupplied";
        public const String Upload_FlowDemanded            = "FlowDemanded";
        public const String Upload_FlowStored              = "FlowStored";
        public const String Upload_HydraulicTimestep       = "HydraulicTimestep";
        public const String Upload_ReportingTimestep       = "ReportingTimestep";
        public const String Upload_FrictionMethod          = "FrictionMethod";
        public const String Upload_UploadStartDatetime     = "UploadStartDatetime";
        public const String Upload_UploadStopDatetime      = "UploadStopDatetime";
        public const String Upload_RowsInserted            = "RowsInserted";
        public const String Upload_RowsUpdated             = "RowsUpdated";
        public const String Upload_RowsDeleted             = "RowsDeleted";
        public const String Upload_Username                = "Username";
        public const String Upload_SourceFile              = "SourceFile";
        public const String Upload_ScenarioNotes           = "ScenarioNotes";

        /// <summary>
        /// AddUnitsRow fills UploadsKey, TableName, ColumnName and Units and never sets UnitsKey.
        /// Its Select filter also spells TableName and ColumnName literally rather than through
        /// these constants, so renaming those two columns means changing that filter as well.
        /// </summary>
        public const String Units_PrimaryKey          = "UnitsKey";
        public const String Units_UploadForeignKey    = "UploadsKey";
        public const String Units_TableName           = "TableName";
        public const String Units_ColumnName          = "ColumnName";
        /// <summary>
        /// Has the same value as the table name ExpectedTables.Units.
        /// </summary>
        public const String Units_Units               = "Units";        
       
        public const String Elements_PrimaryKey       = "ElementsKey";
        public const String Elements_UploadForeignKey = "UploadsKey";
        public const String Elements_ElementID        = "ElementID";
        public const String Elements_ElementType      = "ElementType";
        public const String Elements_Label            = "Label";
        public const String Elements_IsActive         = "IsActive";
        public const String Elements_Zone             = "Zone";
        public const String Elements_GISIDs           = "GISIDs";
        public const String Elements_Notes            = "Notes";
        
        /// <summary>
        /// X, Y, Latitude, Longitude and Elevation live here once per point element rather than in
        /// each specific point element table.
        /// </summary>
        public const String ElementsPoint_PrimaryKey        = "ElementsPointKey";
        public const String ElementsPoint_ElementsForeignKey= "ElementsKey";
        public const String ElementsPoint_Elevation         = "Elevation";
        public const String ElementsPoint_X                 = "X"; 
        public const String ElementsPoint_Y                 = "Y"; 
        public const String ElementsPoint_Latitude          = "Latitude"; 
        public const String ElementsPoint_Longitude         = "Longitude"; 
        
        public const String ElementsJunction_PrimaryKey         = "ElementsJunctionKey";
        public const String ElementsJunction_ElementsPointForeignKey = "ElementsPointKey"; 
        
        public const String ElementsHydrant_PrimaryKey    = "ElementsHydrantKey";
        public const String ElementsHydrant_ElementsPointForeignKey = "ElementsPointKey";  
        
        public const String ElementsReservoir_PrimaryKey       = "ElementsReservoirKey";
        public const String ElementsReservoir_ElementsPointForeignKey  = "ElementsPointKey";
        
        /// <summary>
        /// Besides its key to ElementsPoint, the tank table adds elevation and volume columns that
        /// no other element table has.
        /// </summary>
        public const String ElementsTank_PrimaryKey       = "ElementsTankKey";
        public const String ElementsTank_ElementsPointForeignKey = "ElementsPointKey";
        public const String ElementsTank_BaseElevation    = "BaseElevation";
        public const String ElementsTank_MinElevation     = "MinElevation";
        public const String ElementsTank_MaxElevation     = "MaxElevation";
        public const String ElementsTank_LowAlarmElevation  = "LowAlarmElevation";
        public const String ElementsTank_HighAlarmElevation = "HighAlarmElevation";
        public const String ElementsTank_ActiveVolumeFull   = "ActiveVolumeFull";
        
        public const String ElementsPump_PrimaryKey     = "ElementsPumpKey";
        public const String ElementsPump_ElementsPointForeignKey = "ElementsPointKey";
        public const String ElementsPump_PumpStation    = "PumpStation";
        public const String ElementsPump_DownstreamPipeID = "DownstreamPipeID";
        public const String ElementsPump_IsVariableSpeed   = "IsVariableSpeed";
        
        /// <summary>
        /// ElementsValve, ElementsIsolationValve and ElementsPipe all name their diameter column
        /// Diameter.
        /// </summary>
        public const String ElementsValve_PrimaryKey       = "ElementsValveKey";
        public const String ElementsValve_ElementsPointForeignKey  = "ElementsPointKey";
        public const String ElementsValve_Diameter         = "Diameter";
 
        public const String ElementsIsolationValve_PrimaryKey      = "ElementsIsolationValveKey";
        public const String ElementsIsolationValve_ElementsPointForeignKey = "ElementsPointKey";
        public const String ElementsIsolationValve_AssociatedPipeID = "AssociatedPipeID";
        public const String ElementsIsolationValve_InitialSetting  = "InitialSetting";
        public const String ElementsIsolationValve_Diameter        = "Diameter";
        public const String ElementsIsolationValve_IsOperable      = "IsOperable";
        
        /// <summary>
        /// Unlike the point element tables, ElementsPipe points straight to Elements through
        /// ElementsKey. It names its end nodes by ID in StartNodeID and StopNodeID.
        /// </summary>
        public const String ElementsPipe_PrimaryKey       = "ElementsPipeKey";
        public const String ElementsPipe_ElementsForeignKey = "ElementsKey";
        public const String ElementsPipe_Length           = "Length";
        public const String ElementsPipe_Diameter         = "Diameter";
        public const String ElementsPipe_Roughness        = "Roughness";
        public const String ElementsPipe_MinorLossCoefficient  = "MinorLossCoefficient";
        public const String ElementsPipe_StartNodeID      = "StartNodeID";
        public const String ElementsPipe_StopNodeID       = "StopNodeID";
                 
        /// <summary>
        /// ResultsTimesteps has no UploadsKey column. It refers to uploads through
        /// Uploads_RelatedUploadKey, whose name differs from Upload_PrimaryKey.
        /// </summary>
        public const String ResultsTimesteps_PrimaryKey        = "ResultsTimestepsKey";
        public const String ResultsTimesteps_Timestep          = "Timestep";
        public const String ResultsTimesteps_UploadQuasiForeignKey = "Uploads_RelatedUploadKey";
        
        /// <summary>
        /// Like every results table below, ResultsJunction references ResultsTimesteps through
        /// ResultsTimestepsKey, which equals ResultsTimesteps_PrimaryKey.
        /// </summary>
        public const String ResultsJunction_PrimaryKey         = "ResultsJunctionKey";
        public const String ResultsJunction_ElementsJunctionForeignKey = "ElementsJunctionKey";
        public const String ResultsJunction_ResultsTimestepForeignKey  = "ResultsTimestepsKey";
        public const String ResultsJunction_Pressure           = "Pressure";
        public const String ResultsJunction_Demand             = "Demand";
        public const String ResultsJunction_HGL                = "HGL";
        public const String ResultsJunction_Age                = "Age";
        public const String ResultsJunction_Constituent        = "Constituent";
        public const String ResultsJunction_Trace              = "Trace";
        
        /// <summary>
        /// ResultsHydrant repeats ResultsJunction's six value columns under the same names.
        /// </summary>
        public const String ResultsHydrant_PrimaryKey          = "ResultsHydrantKey";
        public const String ResultsHydrant_ElementsHydrantForeignKey = "ElementsHydrantKey";
        public const String ResultsHydrant_ResultsTimestepForeignKey = "ResultsTimestepsKey";
        public const String ResultsHydrant_Pressure            = "Pressure";
        public const String ResultsHydrant_Demand              = "Demand";
        public const String ResultsHydrant_HGL                 = "HGL";
        public const String ResultsHydrant_Age                 = "Age";
        public const String ResultsHydrant_Constituent         = "Constituent";
        public const String ResultsHydrant_Trace               = "Trace";
        
        /// <summary>
        /// Reservoir and tank results both use FlowInNet, and tanks add Level and PercentFull.
        /// </summary>
        public const String ResultsReservoir_PrimaryKey        = "ResultsReservoirKey";
        public const String ResultsReservoir_ElementsReservoirForeignKey = "ElementsReservoirKey";
        public const String ResultsReservoir_ResultsTimestepForeignKey   = "ResultsTimestepsKey";
        public const String ResultsReservoir_FlowInNet         = "FlowInNet";
        public const String ResultsReservoir_HGL               = "HGL";
        public const String ResultsReservoir_Age               = "Age";
        public const String ResultsReservoir_Constituent       = "Constituent";
        public const String ResultsReservoir_Trace             = "Trace";
        
        public const String ResultsTank_PrimaryKey             = "ResultsTankKey";
        public const String ResultsTank_ElementsTankForeignKey = "ElementsTankKey";
        public const String ResultsTank_ResultsTimestepForeignKey = "ResultsTimestepsKey";
        public const String ResultsTank_Level                  = "Level";
        public const String ResultsTank_PercentFull            = "PercentFull";
        public const String ResultsTank_FlowInNet              = "FlowInNet";
        public const String ResultsTank_HGL                    = "HGL";
        public const String ResultsTank_Age                    = "Age";
        public const String ResultsTank_Constituent            = "Constituent";
        public const String ResultsTank_Trace                  = "Trace";
        
        /// <summary>
        /// Pump results hold PumpHead, Status and RelativeSpeed beside Flow, with no headloss or
        /// velocity column.
        /// </summary>
        public const String ResultsPump_PrimaryKey             =  "ResultsPumpKey";
        public const String ResultsPump_ElementsPumpForeignKey =  "ElementsPumpKey";
        public const String ResultsPump_ResultsTimestepForeignKey = "ResultsTimestepsKey";
        public const String ResultsPump_Flow                   = "Flow";
        public const String ResultsPump_PumpHead               = "PumpHead";
        public const String ResultsPump_Status                 = "Status";
        public const String ResultsPump_RelativeSpeed          = "RelativeSpeed";
        public const String ResultsPump_Age                    = "Age";
        public const String ResultsPump_Constituent            = "Constituent";
        public const String ResultsPump_Trace                  = "Trace";
        
        public const String ResultsValve_PrimaryKey            = "ResultsValveKey";
        public const String ResultsValve_ElementsValveForeignKey = "ElementsValveKey";
        public const String ResultsValve_ResultsTimestepForeignKey = "ResultsTimestepsKey";
        /// <summary>
        /// Valve results call their loss column Headloss, while pipe results use HeadlossGradient;
        /// the two names differ.
        /// </summary>
        public const String ResultsValve_Flow                  = "Flow";
        public const String ResultsValve_Headloss              = "Headloss";
        public const String ResultsValve_Velocity              = "Velocity";
        public const String ResultsValve_Status                = "Status";
        public const String ResultsValve_Age                   = "Age";
        public const String ResultsValve_Constituent           = "Constituent";
        public const String ResultsValve_Trace                 = "Trace";
        
        /// <summary>
        /// ResultsPipe has only Flow, HeadlossGradient and Velocity. Every other results table
        /// carries Age, Constituent and Trace.
        /// </summary>
        public const String ResultsPipe_PrimaryKey             = "ResultsPipeKey";
        public const String ResultsPipe_ElementsPipeForeignKey = "ElementsPipeKey";
        public const String ResultsPipe_ResultsTimestepForeignKey = "ResultsTimestepsKey";
        public const String ResultsPipe_Flow                   = "Flow";
        public const String ResultsPipe_HeadlossGradient       = "HeadlossGradient";
        public const String ResultsPipe_Velocity               = "Velocity";
    }
}
