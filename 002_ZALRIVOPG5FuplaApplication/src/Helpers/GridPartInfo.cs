using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    /// <summary>
    /// This class stores information about grid parts.
    /// </summary>
    public class GridPartInfo
    {
        private ConnectionPoint _connectionPoint;
        private Line            _line;
        private LogicalElement  _elementType;

        /// <summary>
        /// Gets the position of this grid part.
        /// </summary>
        public Point GridPosition
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the type of this grid part.
        /// </summary>
        public LogicalElement ElementType
        {
            get { return this._elementType; }
        }

        /// <summary>
        /// Gets the set connection point of this grid part, if any.
        /// </summary>
        public ConnectionPoint ConnectionPoint
        {
            get
            {
                // A connection point is exposed only while the type is a connection point kind,
                // even though the field itself may hold a value.
                if (this._elementType != LogicalElement.ConnectedPoint &&
                    this._elementType != LogicalElement.FreeConnectionPoint)
                    return null;
                return this._connectionPoint;
            }
        }

        /// <summary>
        /// Gets the set line of this grid part, if any.
        /// </summary>
        public Line Line
        {
            get
            {
                if (this._elementType != LogicalElement.Line)
                    return null;
                return this._line;
            }
        }

        public FuplaId ElementId
        {
            get 
            {
                // The line is checked before the connection point. Each constructor sets at most
                // one of them, so the order decides nothing today but would matter if both were
                // ever set.
                if (this._line != null)
                    return this._line.Id;
                else if (this._connectionPoint != null)
                    return ((IElement)this._connectionPoint.Owner).Id;
               // Zero is returned for a free grid part or one built from a null connection point.
               return (FuplaId)0;
            }
        }

        public FuplaId NetworkId
        {
            get
            {
                if (this._line != null)
                    return this._line.NetworkId;
                else if (this._connectionPoint != null)
                    return this._connectionPoint.NetworkId;
                return (FuplaId)0;
            }
        }

        /// <summary>
        /// Creates a free grid part.
        /// </summary>
        /// <param name="point">The position of the grid part.</param>
        public GridPartInfo(Point point)
        {
            this.GridPosition = point;
        }

        /// <summary>
        /// Creates a grid part with a connection point
        /// </summary>
        /// <param name="connPoint">The attached connection point (connected/free) at this position</param>
        public GridPartInfo(ConnectionPoint connPoint)
        {
            // With a null point nothing is set: the element type keeps its default value and
            // GridPosition stays at the default Point.
            if (connPoint == null)
                return;
            // A point that still accepts connections is classed as free; otherwise it counts as
            // connected.
            if (connPoint.AcceptsNewConnections)
                this._elementType = LogicalElement.FreeConnectionPoint;
            else
                this._elementType = LogicalElement.ConnectedPoint;
            this._connectionPoint = connPoint;
            this.GridPosition = connPoint.Position;
        }

        /// <summary>
        /// Creates a grid part with an attached line.
        /// </summary>
        /// <param name="line">The attached line.</param>
        /// <param name="gridPosition">The exact grid position (which part of the line)</param>
        public GridPartInfo(Line line, Point gridPosition)
        {
            // The position is passed in because a line covers several grid cells and its own data
            // does not say which cell this is.
            this.GridPosition = gridPosition;
            this._elementType = LogicalElement.Line;
            this._line = line;
        }
    }
}
