namespace ZALRIVO.PG5.Fupla.Application.Actions
{
  /// <summary>
  /// The different possible actions, stored in the ModelAction
  /// </summary>
  public enum ModelActionType
  {
    /// <summary>
    /// Add an element
    /// </summary>
    Add,
    /// <summary>
    /// Delete an element
    /// </summary>
    Delete,
    /// <summary>
    /// Move an element
    /// </summary>
    Move,
    /// <summary>
    /// Move all elements of the list
    /// </summary>
    ShiftPosition,
      /// <summary>
      /// Stretch an F-Box
      /// </summary>
    StretchFBox,
    /// <summary>
    /// Change the information at a given connection point
    /// </summary>
    MigrateConnectionPoint
      }
}
