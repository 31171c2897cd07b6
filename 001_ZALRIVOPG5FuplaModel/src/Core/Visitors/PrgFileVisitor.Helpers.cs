namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    using System.Diagnostics;
    using ZALRIVO.PG5.Fupla.Services.BasicTypes;

    /// <summary>
    /// Line segment belonging to a network, used while sweeping lines.
    /// </summary>
    [DebuggerDisplay("({Pt1.X}-{Pt1.Y}, {Pt2.X}-{Pt2.Y})")]
    internal class PrbSweepSegment
    {
        #region Properties
        /// <summary>
        /// First point of the segment (no orientation)
        /// </summary>
        internal Point Pt1 { get; set; }
        /// <summary>
        /// Second point of the segment (no orientation)
        /// </summary>
        internal Point Pt2 { get; set; }
        /// <summary>
        /// The network the segment belongs to.
        /// </summary>
        internal Network Network { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// The line argument is not stored; only the points and the network are kept.
        /// </summary>
        public PrbSweepSegment(Point pt1, Point pt2, Line line, Network network)
        {
            Pt1 = pt1;
            Pt2 = pt2;
            this.Network = network;
        }
        #endregion
    }
}
