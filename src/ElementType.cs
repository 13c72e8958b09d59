namespace Syrofen.DataIntegration.Water
{
  /// <summary>
  /// An enum of element types - Pump, Valve, etc.
  /// </summary>
  internal enum ElementType
  {
    /// <summary>
    /// Identifies a link element.
    /// </summary>
    Link,
    
    /// <summary>
    /// Identifies a node element.
    /// </summary>
    Node,
    
    /// <summary>
    /// Identifies a tank element.
    /// </summary>
    Tank,
    
    /// <summary>
    /// Identifies a pump element.
    /// </summary>
    Pump,
    /// <summary>
    /// Variable speed pump battery, pump station and turbine types are only produced by the energy
    /// element classification.
    /// </summary>
    VSPB,
    PumpStation,
    Turbine,
    
    /// <summary>
    /// Identifies an unknown element.
    /// </summary>
    Unknown
  }
}
