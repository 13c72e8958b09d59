namespace Syrofen.DataIntegration.Water.PressureResults.OutFile
{
  /// <summary>
  /// This struct associates an OUT file field with a string key used for lookup in the resources file.
  /// </summary>
  internal struct OutFileFieldNameKeys
  {
    /// <summary>
    /// Resource keys for pressure file fields; field names are matched against their localized
    /// text, not against the keys themselves.
    /// </summary>
    public const string Pressure = "hdiw_FieldName_Pressure";
    public const string HydraulicGrade = "hdiw_FieldName_HydraulicGrade";
    public const string Level = "hdiw_FieldName_Level";
    public const string Flow = "hdiw_FieldName_Flow";
    public const string Velocity = "hdiw_FieldName_Velocity";
    public const string Demand = "hdiw_FieldName_Demand";
    public const string Headloss = "hdiw_FieldName_Headloss";
    /// <summary>
    /// Quality, NodeQuality and LinkQuality are separate keys, so each is looked up on its own.
    /// </summary>
    public const string Quality = "hdiw_FieldName_Quality";
    public const string NodeQuality = "hdiw_FieldName_NodeQuality";
    public const string LinkQuality = "hdiw_FieldName_LinkQuality";
    public const string Setting = "hdiw_FieldName_Setting";
    public const string Status = "hdiw_FieldName_Status";
    public const string PumpHead = "hdiw_FieldName_PumpHead";
  }
}
