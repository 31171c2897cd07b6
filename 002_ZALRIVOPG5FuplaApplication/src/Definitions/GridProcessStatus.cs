namespace ZALRIVO.PG5.Fupla.Application.Definitions
{
    /// <summary>
    /// Result of the [fbodef] grid process
    /// </summary>
    public enum GridProcessStatus
    {
        /// <summary>
        /// Everything went ok.
        /// </summary>
        Success,
        /// <summary>
        /// The process encountered some error. Nothing got created or defined.
        /// </summary>
        Failure,
        /// <summary>
        /// Connections could not be matched or resized, this was a stop requirement in settings.
        /// </summary>
        CannotMatch,
        /// <summary>
        /// Connections could not be routed, this was a stop requirement in settings.
        /// </summary>
        CannotRoute,
        /// <summary>
        /// F-Box can not find a space towards the right on the page
        /// </summary>
        CannotFindSpace
    }
}
