namespace ZALRIVO.PG5.Fupla.Application.FBoxProcess.Update
{
  /// <summary>
  /// Status after the current Item Update
  /// </summary>
  public enum ItemUpdateStatus
  {
    /// <summary>
    /// The F-Box could be updated without error.
    /// </summary>
    NoError,
    /// <summary>
    /// The F-Box could not be updated automatically by fupla, manual assistance is required.
    /// </summary>
    CannotUpdateAutomatically,
    /// <summary>
    /// F-Box could not find a space below the original one for allocation.
    /// </summary>
    CannotFindPlace,
    /// <summary>
    /// The F-Box connections cannot be routed in the given space.
    /// </summary>
    CannotFindRoute,
    /// <summary>
    /// The new F-Box connections could not be matched with the old connections, and their original position is hence undefined.
    /// </summary>
    CannotMatchConnectionPoint,
    /// <summary>
    /// The parameter from the constant list could not be matched into the new F-Box.
    /// </summary>
    CannotMatchConstantParam,
    /// <summary>
    /// The parameter from the static list could not be matched into the new F-Box.
    /// </summary>
    CannotMatchStaticParam,
  }
}
