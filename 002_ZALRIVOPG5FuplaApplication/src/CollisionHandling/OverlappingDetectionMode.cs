namespace ZALRIVO.PG5.Fupla.Application.CollisionHandling
{
    /// <summary>
    /// How to detect any overlapping situation
    /// </summary>
    public enum OverlappingDetectionMode
    {
        /// <summary>
        /// A single point
        /// </summary>
        OverlappingPoint,
        /// <summary>
        /// Only the border with other element(s) 
        /// </summary>
        OverlappingBorder,
        /// <summary>
        /// Only the border with other element(s), ignoring the surfaces
        /// </summary>
        OverlappingBorderExcludingSurfaces,
        /// <summary>
        /// The surface with other element(s)
        /// </summary>
        OverlappingAreas
    }
}
