namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
  /// <summary>
  /// Represents the status, when two potential objects are playing "connectability roulette"
  /// </summary>
  public enum ConnectabilityStatus
  {
    /// <summary>
    /// Both points are perfectly compatible to each other and produce a perfectly valid connection.
    /// </summary>
    Valid, // Keep always first
    /// <summary>
    /// One of the connected objects use an incompatible ConnectionType with the other one, and as such cannot be connected directly.
    /// </summary>
    IncompatibleMediaTypes,
    /// <summary>
    /// One of the connected objects' networks have devices which are not listed in the other object's network, and as such cannot be connected.
    /// </summary>
    IncompatibleNetworks,
    /// <summary>
    /// Both points are not compatible to each other, or some underlined objects are invalid. 
    /// </summary>
    Invalid // Keep always last
  }
}
