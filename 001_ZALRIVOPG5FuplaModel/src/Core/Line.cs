 using System;
 using System.Collections.Generic;
 using System.Diagnostics;
 using System.Linq;

 using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
 using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
 using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
 using ZALRIVO.PG5.Fupla.Model.Helpers;
 using ZALRIVO.PG5.Fupla.Services;
 using ZALRIVO.PG5.Fupla.Services.BasicTypes;

 namespace ZALRIVO.PG5.Fupla.Model.Core
 {

  /// <summary>
  /// A 90 degrees segmentes represention of a plc-program network inter-connection.
  /// </summary>
  [DebuggerDisplay ( "Line {(int)Id}: {LinePath.Count} segments" )]
  public class Line : IVectorized, IConnectedModelElement, INetworkModelElement, ISymbolsContainer, INetworkLabelsContainer, IMacroIdContainer
  {

#region members

   //let them fields, the properties really helps to trigger changes in the functionality ( e.g. start,end positions etc )

   private FuplaId _id;

   private List<LineSegment> _linePath = new List<LineSegment>();

   private ConnectionPoint _connectionStart;

   private ConnectionPoint _connectionEnd;

#endregion


#region properties

   /// <summary>
   /// gets a value indicating whether the element has already been deleted or not
   /// </summary>
   public bool IsDeleted { get; private set; }


   /// <summary>
   /// Gets the line ID
   /// </summary>
   public FuplaId Id
   {
    // The id is created on first access; Clone resets it to null so a copy gets its own id.
    get { return _id = _id ?? new FuplaId(); }
   }

   /// <summary>
   /// Gets and sets the parent's ID
   /// </summary>
   public FuplaId ParentId { get; set; }

   /// <summary>
   /// Value that indicates whether the element or its psb parent have to be fetched for the network labels
   /// </summary>
   public bool RelatesToPageContent { get { return true; } }

   /// <summary>
   /// Gets/Sets which <see cref="ConnectionPoint"/> is the real start of the connection when a sequence of <see cref="LineSegment"/>s is added.
   /// </summary>
   public ConnectionPoint ConnectionStart
   {
    get
    {
     return _connectionStart;
    }
    set
    {
     // Setting null unregisters this line from the old point. Setting a new point unregisters from
     // a different old point, and Add is called even when the same point is set again, so Add must
     // tolerate repeats.
     if ( value == null )
     {
      if ( _connectionStart == null ) return;
      _connectionStart.Remove ( this );
      _connectionStart = null;
     }
     else
     {
      if ( _connectionStart != null && !Equals ( _connectionStart, value ) )
      {
       _connectionStart.Remove ( this );
      }
      _connectionStart = value;
      _connectionStart.Add ( this );
     }
    }
   }

   /// <summary>
   /// Gets/Sets which <see cref="ConnectionPoint"/> is the real end of the connection when a sequence of <see cref="LineSegment"/> is added.
   /// </summary>
   public ConnectionPoint ConnectionEnd
   {
    get
    {
     return _connectionEnd;
    }
    set
    {
     if ( value == null )
     {
      if ( _connectionEnd == null ) return;
      _connectionEnd.Remove ( this );
      _connectionEnd = null;
     }
     else
     {
      if ( _connectionEnd != null && !Equals ( _connectionEnd, value ) )
      {
       _connectionEnd.Remove ( this );
      }
      _connectionEnd = value;
      _connectionEnd.Add ( this );
     }
    }
   }

   /// <summary>
   /// this is the path the line takes. it must represent a continous path.
   /// </summary>
   public List<LineSegment> LinePath
   {
    get
    {
     return _linePath;
    }
   }

   /// <summary>
   /// Network ID accessor for CollisionObserver
   /// </summary>
   public FuplaId NetworkId
   {
    get { return ParentId; }
   }

   /// <summary>
   /// layer accessor for CollisionObserver
   /// </summary>
   public CollisionLayer Layer
   {
    get { return CollisionLayer.Layer0; }
   }

   /// <summary>
   /// Gets a value indicating whether the element can be selected by the user or not
   /// </summary>
   public bool IsUserSelectable
   {
    get { return true; }
   }

#endregion


   public void Dispose()
   {
   }


   /// <summary>
   /// Builds a single straight path between both points. UpdatePath returns false and leaves the
   /// path empty when the two positions differ in both X and Y.
   /// </summary>
   public static Line CreateNullLine(ConnectionPoint start, ConnectionPoint end)
   {
    var result = new Line { ConnectionStart = start, ConnectionEnd = end };
    result.UpdatePath ( new[] { start.Position, end.Position } );
    return result;
   }

#region events

   /// <summary>
   /// fired if the path has been updated.
   /// </summary>
   public event UpdatedPathEventHandler UpdatedPath;

#endregion


   public void Delete(bool delete, IEnumerable<SymbolScope> deletedScopes = null)
   {
    IsDeleted = delete;
   }

   public IModelElement DeepCopy(DeepCopyContext context)
   {
    return Clone();
   }

   /// <summary>
   /// creates a deep (non)copy of the line
   /// </summary>
   /// <returns> The cloned object as Line, for convenience</returns>
   public Line Clone()
   {
    // Create a shallow copy
    var clone = ( Line ) MemberwiseClone ();

    // Reset the id
    clone._id = null;
    // Handlers of the source must not fire for the copy, since MemberwiseClone copied the
    // delegate.
    clone.UpdatedPath = null;
    // Copy over the line path
    clone._linePath = new List<LineSegment> (
     LinePath.Select ( sourceSegment => sourceSegment.Clone ( clone ) )
    );

    // The connection fields still hold the source's points after MemberwiseClone. Assigning them
    // through the properties adds the clone to each point; the setter's Equals check then skips
    // removing the source's registration.
    clone.ConnectionStart = ConnectionStart;
    clone.ConnectionEnd = ConnectionEnd;

    return clone;
   }

   public Size GetPathEndOffset()
   {
    // Sums every segment's offset. For example Right 5 then Down 3 gives (5,3), which added to the
    // start position must equal the end position for a well-formed path.
    return _linePath.Aggregate ( new Size (), ( current, segment ) => current + segment.GetOffset () );
   }

   public bool AddSegment(Point startPos, Point endPos)
   {
    return AddSegment ( startPos, endPos, _linePath );
   }

   /// <summary>
   /// Merges two connecting lines that use the same IDs, if that leaves the lines well formed
   /// </summary>
   /// <param name="lineA"> first line </param>
   /// <param name="lineB"> second line </param>
   /// <returns> Merged line if merge successful, null otherwise </returns>
   public static Line TryMerge(Line lineA, Line lineB)
   {
    Line retLine = null;
    IEnumerator<LineSegment>ePointsToMerge;
    ConnectionPoint endpoint;
    // Test all 4 endpoint ID permutations, create the connection if we find a match
    if ( lineA.ConnectionStart == lineB.ConnectionEnd )
    {
     // Start leads into end
     retLine = lineB.Clone ();
     // Reassigning the start through the property keeps the connection point's own line list in
     // step with the clone.
     retLine.ConnectionStart = retLine.GetMergeablePoint ( true );
     ePointsToMerge = lineA.LinePath.GetEnumerator ();
     endpoint = lineA.GetMergeablePoint ( false );
    }
    else if ( lineA.ConnectionEnd == lineB.ConnectionStart )
    {
     // End leads into start
     retLine = lineA.Clone ();
     retLine.ConnectionStart = retLine.GetMergeablePoint ( true );
     ePointsToMerge = lineB.LinePath.GetEnumerator ();
     endpoint = lineB.GetMergeablePoint ( false );
    }
    else if ( lineA.ConnectionStart == lineB.ConnectionStart )
    {
     // Start and end share same point, invert the clone and append
     retLine = lineA.Clone ();
     // The clone is reversed so its former start becomes its end, which is the point shared with
     // lineB's start; after that lineB's segments can be appended in order.
     retLine.invert ();
     retLine.ConnectionStart = retLine.GetMergeablePoint ( true );
     ePointsToMerge = lineB.LinePath.GetEnumerator ();
     endpoint = lineB.GetMergeablePoint ( false );
    }
    else if ( lineA.ConnectionEnd == lineB.ConnectionEnd )
    {
     // Here lineB is reversed so its shared end becomes its start; lineA's path then runs straight
     // into it.
     Line lineBClone;
     retLine = lineA.Clone ();
     retLine.ConnectionStart = retLine.GetMergeablePoint ( true );
     lineBClone = lineB.Clone ();
     lineBClone.invert ();
     ePointsToMerge = lineBClone.LinePath.GetEnumerator ();
     endpoint = lineBClone.GetMergeablePoint ( false );
     // we have to remove the line, because it it is invalid now
     lineBClone.Disconnect ();
    }
    else
    {
     return null;
    }

    // Merge the two lines
    if ( ePointsToMerge.MoveNext () )
    {
     // The first appended segment may continue in the same direction as the last one; TryMerge
     // then folds it in so two collinear segments do not sit side by side. Only the first one can
     // need this, since the rest of lineB's path is already well formed.
     LineSegment lastSegmentOfRetLine = retLine.LinePath.LastOrDefault ();
     if ( lastSegmentOfRetLine == null || !lastSegmentOfRetLine.TryMerge ( ePointsToMerge.Current ) )
      retLine.LinePath.Add ( ePointsToMerge.Current ); // add first point as is
     while ( ePointsToMerge.MoveNext () )
     {
      retLine.LinePath.Add ( ePointsToMerge.Current );
     }
    }

    //extend the endpoint as needed
    retLine.ConnectionEnd = endpoint;

    return retLine;
   }

   /// <summary>
   /// Sets the macro id allocator to use
   /// </summary>
   /// <param name="macroIdAllocator">Macro id allocator to use</param>
   public void SetMacroIdAllocator(IMacroIdAllocator macroIdAllocator)
   {
    //nothing to do
   }

   /// <summary>
   /// Updates the references to the macro id allocator to either add or remove
   /// references to the macro id allocator.
   /// </summary>
   /// <param name="add">Value to indicate whether to add or to remove macro id allocator references</param>
   public void UpdateMacroIdReferences(bool add)
   {
    //nothing to do
   }

   /// <summary>
   /// interface implementation for allocating a new id for this symbol
   /// </summary>
   /// <param name="symbolMgr"> the id manager the symbol can obtain a new ID from </param>
   public void SetSymbolManager(ISymbolsManager symbolMgr)
   {
   }

   public void SetNetworkLabelManager(INetworkLabelManager networkLabelMgr)
   {
    // nothing to do
   }

   /// <summary>
   /// Updates the references of the network label items of the model.
   /// </summary>
   /// <param name="add">Value indicating whether references should be add - true - or removed - false - </param>
   public void UpdateNetworkLabelsReferences(bool add)
   {
    // Nothing to do
   }

   /// <summary>
   /// Updates the network labels id of the network model element
   /// </summary>
   /// <param name="labelIdConversionDictionary">Dictionary that represents correspondance between old - key - and new network label id - value - </param>
   public void UpdateNetworkLabelIds(IDictionary<LabelId, LabelId> labelIdConversionDictionary)
   {
    // Nothing to do
   }

   /// <summary>
   /// Updates the symbol manager references to add or to remove symbols usage
   /// </summary>
   /// <param name="add">Indicates whether to remove reference - false -  or to add references - true - </param>
   /// <param name="managedScopes">Scopes that are managed (entirely or just parts)</param>
   public void UpdateSymbolsReferences(bool add, IEnumerable<SymbolScope> managedScopes)
   {
    // Nothing to do
   }

   /// <summary>
   /// Resets the references to predefined symbols
   /// </summary>
   public void ResetPredefinedSymbolsReferences()
   {
    // Nothing to do
   }

   /// <summary>
   /// Updates the symbol id of the network model element
   /// </summary>
   /// <param name="symbolIdConversionDictionary">Dictionary that represents correspondance between old - key - and new symbol id - value - </param>
   public void UpdateSymbolId(IDictionary<int, int> symbolIdConversionDictionary)
   {
    // Nothing to do
   }

   /// <summary>
   /// Returns an enumeration on the <see cref="IdAllocators.FuplaId"/> of the symbol usages with the passed in <paramref name="symbolId"/>.
   /// </summary>
   /// <param name="symbolId">Id of the symbol for which usage has to be verified</param>
   /// <returns>Enumeration on the usage's FuplaIds for the symbol with the given ID.</returns>
   public IEnumerable<FuplaId> EnumerateElementsIdsUsingSymbol(int symbolId)
   {
    yield break;
   }

   /// <summary>
   /// Enumerates the item ids of the symbol item containers used by the model
   /// </summary>
   /// <returns>Item ids of the symbol item containers used by the model</returns>
   public IEnumerable<Tuple<FuplaId, ItemId>> EnumerateSymbolContainerItemIds()
   {
    yield break;
   }

   /// <summary>
   /// Enumerates the network label ids used by the network label container
   /// </summary>
   /// <returns>In use network labels ids on the network</returns>
   public IEnumerable<LabelId> EnumerateUsedNetworkLabelIds()
   {
    yield break;
   }

   /// <summary>
   /// Enumerates the symbol ids used by the model
   /// </summary>
   /// <returns>In use symbol ids on the network</returns>
   public IEnumerable<int> EnumerateUsedSymbolIds()
   {
    yield break;
   }

   /// <summary>
   /// Gets the symbol id used for the symbol usage corresponding to a given element id and given item id
   /// </summary>
   /// <param name="eltId">Element id with which to contextualize the search</param>
   /// <param name="itemId">Item id providing the index</param>
   /// <returns>Symbol id of the symbol usage corresponding to the searching context</returns>
   public int GetUsedSymbolId(FuplaId eltId, ItemId itemId)
   {
    return 0;
   }

   /// <summary>
   /// Enumerates the predefined symbol ids used by the model
   /// </summary>
   /// <returns>In use predefined symbol ids on the network</returns>
   public IEnumerable<int> EnumerateUsedPredefinedSymbolIds()
   {
    yield break;
   }

   /// <summary>
   /// Checks whether a symbol media is compatible with a specific symbol usage
   /// </summary>
   /// <param name="eltId">FuplaId of the element holding the symbol usage</param>
   /// <param name="itemId">Id of the item within the element</param>
   /// <param name="symbolMedia">Symbol media to check</param>
   /// <returns>True if the symbol media is compatible with the symbol usage, false otherwise</returns>
   public bool IsCompatibleSymbolMedia(FuplaId eltId, ItemId itemId, SymbolMediaType symbolMedia)
   {
    return false;
   }

   /// <summary>
   /// Gets the default symbol media corresponding to a symbol usage
   /// </summary>
   /// <param name="eltId">FuplaId of the element holding the symbol usage</param>
   /// <param name="itemId">Id of the item within the element</param>
   /// <returns>Default symbol media of the symbol usage</returns>
   public SymbolMediaType GetDefaultSymbolMedia(FuplaId eltId, ItemId itemId)
   {
    return SymbolMediaType.Unknown;
   }

   /// <summary>
   /// Gets the currently selected symbol media for a symbol usage
   /// </summary>
   /// <param name="eltId">FuplaId of the element holding the symbol usage</param>
   /// <param name="itemId">Id of the item within the element</param>
   /// <returns>Currently selected symbol media of the symbol usage</returns>
   public SymbolMediaType GetContextSymbolMedia(FuplaId eltId, ItemId itemId)
   {
    return SymbolMediaType.Unknown;
   }

   /// <summary>
   /// Updates the  connection points of the model element
   /// </summary>
   /// <param name="newConnectionPoints">Dictionary that represents correspondance between old - key - and new connection points - value - </param>
   public void UpdateConnectionPoints(Dictionary<ConnectionPoint, ConnectionPoint> newConnectionPoints)
   {
    ConnectionPoint newConnectionPoint;
    if ( ConnectionStart != null )
    {
     if ( newConnectionPoints.TryGetValue ( ConnectionStart, out newConnectionPoint ) )
     {
      ConnectionStart = newConnectionPoint;
     }
    }
    if ( ConnectionEnd != null )
    {
     if ( newConnectionPoints.TryGetValue ( ConnectionEnd, out newConnectionPoint ) )
     {
      ConnectionEnd = newConnectionPoint;
     }
    }
   }

   /// <summary>
   /// Enumerates the model's connection point
   /// </summary>
   /// <returns>Model's connection points</returns>
   public IEnumerable<ConnectionPoint> EnumerateConnectionPoints()
   {
    if ( ConnectionStart != null )
    {
     yield return ConnectionStart;
    }
    if ( ConnectionEnd != null )
    {
     yield return ConnectionEnd;
    }

   }

   /// <summary>
   /// Replaces the connection point that corresponds to the given one by a connection point that corresponds
   /// to the given new one
   /// </summary>
   /// <param name="connectionPoint">Connection point to replace</param>
   /// <param name="newConnectionPoint">New connection point</param>
   /// <returns>Replaced connection point, null if no connection point was found for the given one</returns>
   public ConnectionPoint ReplaceConnectionPoint(ConnectionPoint connectionPoint, ConnectionPoint newConnectionPoint)
   {
    var conPoint = EnumerateConnectionPoints ().FirstOrDefault ( cp => cp == connectionPoint );
    if ( conPoint == null )
     return null;

    bool isConnectionStart = conPoint == ConnectionStart;
    // The path is only rewritten when the new point moves and there is a path to rewrite. The path
    // is changed before the property is reassigned, while the old connection start still supplies
    // the walk's starting position.
    if ( !( newConnectionPoint.Position - conPoint.Position ).IsEmpty && LinePath.Count > 0 )
    {
     ReplaceConnectionPoint ( newConnectionPoint.Position, isConnectionStart );
    }

    ConnectionPoint previousConPoint = conPoint;
    if ( isConnectionStart )
    {
     ConnectionStart = newConnectionPoint;
    }
    else
    {
     ConnectionEnd = newConnectionPoint;
    }
    return previousConPoint;
   }

   /// <summary>
   /// Replaces the connection point of the line by the line part between connection point and given position
   /// </summary>
   /// <param name="newConnectionPointPosition">Position of the new connection point</param>
   /// <param name="connectionStart">Value indicating whether the connection point to replace is the line start or line end</param>
   private void ReplaceConnectionPoint(Point newConnectionPointPosition, bool connectionStart)
   {
    // Check we do have a connection points
    if ( ConnectionStart == null )
     return;
    // Retrieve connection point position
    var connectionPointPosition = ConnectionStart.Position;

    // Declare line  path sequences temporary holder
    var replacedPath = new List<LineSegment> ();

    // Declare value representing whether the connection point replacement has already been processed or not
    bool isTargetLineSegmentPositionReplaced = !connectionStart;

    // Declare value representing whether replaced line segment has already been processed or not (bug correctness correction
    bool isLineSegmentReplacementProcessed = false;

    // Iterate over each line segment
    foreach ( var lineSegment in LinePath )
    {
     // Retrieve line segment target position
     Point lineSegmentEndPosition = new Point ( connectionPointPosition.X, connectionPointPosition.Y );
     lineSegmentEndPosition += lineSegment.GetOffset ();

     // Initialize line segment rect
     Rect lineSegmentRect = new Rect (
      lineSegment.IsPositiveWay ? connectionPointPosition : lineSegmentEndPosition,
      Point.GetAbsDiff ( lineSegmentEndPosition, connectionPointPosition )
      );

     // Check whether the connection point is going to be processed
     if ( !isLineSegmentReplacementProcessed && lineSegmentRect.ContainsIncludingBorder ( newConnectionPointPosition ) )
     {
      // Check replacement point position
      if ( connectionPointPosition == newConnectionPointPosition )
      {
       // New connection point position is line segment start position
       // If current segment replacement - Enqueue the current line segment that's not replaced yet
       if ( connectionStart )
        replacedPath.Add ( lineSegment );
      }
      else
      if ( lineSegmentEndPosition == newConnectionPointPosition )
      {
       // New connection point position is line segment end position
       // If end segment replacement - Enqueue the current line segment that's not replaced yet
       if ( !connectionStart )
        replacedPath.Add ( lineSegment );
      }
      else
      {
       // New connection point position is line segment inner position
       // Retrieve line segment length offset
       Size lineSegmentreplacementOffset = connectionStart
                 ? connectionPointPosition - newConnectionPointPosition
                  : newConnectionPointPosition - lineSegmentEndPosition;

       // Check line segment direction
       if ( lineSegment.Direction == Direction.Horizontal )
       {
        replacedPath.Add (
         new LineSegment (
          this,
          lineSegment.Way,
          lineSegment.IsPositiveWay ? lineSegment.Length + lineSegmentreplacementOffset.X : lineSegment.Length - lineSegmentreplacementOffset.X
         )
        );
       }
       else
        if ( lineSegment.Direction == Direction.Vertical )
       {
        // New connection point position is line segment end position
        replacedPath.Add (
         new LineSegment (
          this,
          lineSegment.Way,
          lineSegment.IsPositiveWay ? lineSegment.Length + lineSegmentreplacementOffset.Y : lineSegment.Length - lineSegmentreplacementOffset.Y
         )
        );
       }
      }

      // Invert value representing whether the connection point replacement has already been processed or not
      isTargetLineSegmentPositionReplaced = !isTargetLineSegmentPositionReplaced;
      // From here on, segments after the target are kept only for a start replacement.
      isLineSegmentReplacementProcessed = true;
     }
     else
     // Check whether line has already been processed or not
     if ( isTargetLineSegmentPositionReplaced )
     {
      // Enqueue current line segment
      replacedPath.Add ( lineSegment );
     }

     // Update current position to position 
     connectionPointPosition = lineSegmentEndPosition;
    }

    // Update line path
    LinePath.Clear ();
    LinePath.AddRange ( replacedPath );
    // Listeners are told only after the whole path has been swapped, so they never see a
    // half-built path.
    if ( UpdatedPath != null )
     UpdatedPath ( Id );
   }

   /// <summary>
   /// Determines whether it is possible to stretch or shrink the line segment that defines the connection point
   /// </summary>
   /// <param name="connPoint"> Connection point to stretch or shrink </param>
   /// <param name="connPointOffset"> New position of the connection point relative to the symbol, as offset of its currently allocated position </param>
   /// <returns>true in case the connection point can be stretched or shrunk, false in all other cases</returns>
   public bool CanStretchOrShrinkConnectionPointSegment(ConnectionPoint connPoint, Point connPointOffset)
   {
    // Only the first or last segment can be stretched, depending on which end the point is.
    // Connection points are matched by ItemId here, not by reference.
    bool isConnectionStart;
    var segment = GetConnectionPointSegment ( connPoint, out isConnectionStart );
    if ( segment == null ) return false;

    var newLength = GetStretchedOrShrunkSegmentLength ( segment, isConnectionStart, connPointOffset );

    // false if the length of the segment is less than one, because the line will not be well formed
    return newLength >= 1;
   }

   /// <summary>
   /// Returns the line with the stretched or shrunk line segment that defines the connection point.
   /// </summary>
   /// <param name="connPoint"> The connection point to stretch or shrink </param>
   /// <param name="connPointOffset"> New position of the connection point relative to the symbol, as offset of its currently allocated position </param>
   /// <returns>the line with stretched or shrunk line segment</returns>
   public Line StretchOrShrinkConnectionPointSegment(ConnectionPoint connPoint, Point connPointOffset)
   {
    // Returns a new line and leaves this one unchanged; null means the point does not belong to
    // this line.
    bool isConnectionStart;
    var segment = GetConnectionPointSegment ( connPoint, out isConnectionStart );
    if ( segment == null ) return null;

    var resultClone = Clone ();
    resultClone._linePath.Clear ();

    Point correctOffset;
    foreach ( var s in LinePath )
    {
     if ( s == segment )
     {
      // For the end segment the adjusted segment comes first and the jog follows. For the start
      // segment the jog comes first so the line leaves the moved point.
      if ( !isConnectionStart )
      {
       resultClone.AddSegment ( s.Way, GetStretchedOrShrunkSegmentLength ( s, isConnectionStart, connPointOffset ) );
      }

      // A sideways move of the point needs a perpendicular jog. At the start end it is inserted
      // before the end segment with the opposite sign, and at the end it is appended after the
      // segment with the offset's own sign. For example an end point moved by (0,2) on a
      // horizontal end segment appends Down 2.
      correctOffset = isConnectionStart ? new Point () - connPointOffset : connPointOffset;
      //handle the perpendicular path
      if ( connPointOffset.X != 0 && s.Direction == Direction.Vertical )
      {
       resultClone.AddSegment ( Way.Right, correctOffset.X );
      }
      else if ( connPointOffset.Y != 0 && s.Direction == Direction.Horizontal )
      {
       resultClone.AddSegment ( Way.Down, correctOffset.Y );
      }

      if ( isConnectionStart )
      {
       resultClone.AddSegment ( s.Way, GetStretchedOrShrunkSegmentLength ( s, isConnectionStart, connPointOffset ) );
      }
     }
     else
     {
      resultClone.AddSegment ( s.Way, s.Length );
     }
    }

    return resultClone;
   }

   #region Extensions to line model for routing algorithm (and others)
   /// <summary>
   /// Enumerates a list of points defining the line
   /// </summary>
   /// <returns>list of points defining the line</returns>
   public IEnumerable<Point> EnumeratePath()
   {
    return LineHelper.EnumerateLinePoints ( this );
   }

   /// <summary>
   /// Enumerates a list of line segments defining the line, where each line segment is defined with two points,
   /// representing the position of the two edges
   /// </summary>
   /// <returns>list of line segments defining the line</returns>
   public IEnumerable<Tuple<Point, Point>> EnumeratePathSegments()
   {
    List<Tuple<Point, Point>> segments = new List<Tuple<Point, Point>> ();
    var linePoints = LineHelper.EnumerateLinePoints ( this ).ToList ();
    // First throws when the enumerated point list is empty.
    var prevPoint = linePoints.First ();
    for ( int i = 1; i < linePoints.Count; i++ )
    {
     segments.Add ( Tuple.Create ( prevPoint, linePoints[i] ) );
     prevPoint = linePoints[i];
    }
    return segments;
   }

   /// <summary>
   /// Enumerates a list of rectangles that constitute the line segments.
   /// </summary>
   /// <returns>list of rectangles that surround the line segments</returns>
   public IEnumerable<Rect> EnumerateSegmentsRects()
   {
    foreach ( var lineSegment in EnumeratePathSegments () )
    {
     Rect lineSegmentRect = default ( Rect );
     lineSegmentRect.X = Math.Min ( lineSegment.Item1.X, lineSegment.Item2.X );
     lineSegmentRect.Y = Math.Min ( lineSegment.Item1.Y, lineSegment.Item2.Y );
     lineSegmentRect.Width = Math.Abs ( lineSegment.Item1.X - lineSegment.Item2.X );
     lineSegmentRect.Height = Math.Abs ( lineSegment.Item1.Y - lineSegment.Item2.Y );
     yield return lineSegmentRect;
    }
   }

   /// <summary>
   /// Handles a list of points defining the path of a line, where the first and the
   /// last points correspond to the connection points then create the corresponding line segments
   /// </summary>
   public bool UpdatePath(IEnumerable<Point> points)
   {
    // The path is accepted only if it starts and ends exactly on both connection points; it throws
    // when either point is missing. An empty sequence gives default points for both ends.
    var start = points.FirstOrDefault ();
    var end = points.LastOrDefault ();

    if ( ConnectionStart.Position != start || ConnectionEnd.Position != end )
    {
     return false;
    }
    List<LineSegment> retList = new List<LineSegment> ();

    Point currentPoint = default ( Point );
    foreach ( var p in points )
    {
     // An empty point marks that no previous point exists yet. A path point equal to the default
     // point is therefore also taken as a fresh start, and no segment is built to reach it.
     if ( currentPoint.IsEmpty )
     {
      currentPoint = p;
      continue;
     }
     // One diagonal step rejects the whole update, and the existing path is kept.
     if ( !AddSegment ( currentPoint, p, retList ) )
      return false;
     currentPoint = p;
    }

    // Update path
    LinePath.Clear ();
    LinePath.AddRange ( retList );
    if ( UpdatedPath != null )
     UpdatedPath ( Id );
    return true;
   }

   /// <summary>
   /// Moves the parallel segment to the one whose id is given at the back or the front
   /// </summary>
   /// <param name="segmentId">Id of the segment to modify</param>
   /// <param name="offset">Offset of the segment id</param>
   /// <param name="modifiedSegment">The modified segment if 
   /// the operation was successful false in any other case is returned in this parameter.</param> 
   /// <returns>he line with modified segment if
   /// the operation was successful null in any other case</returns>
   public Line MoveSegment(ItemId segmentId, int offset, out LineSegment modifiedSegment)
   {
    // Shifts the chosen segment sideways by offset. The neighbouring segments are lengthened or
    // shortened to meet it, and a new jog is inserted when the segment touches an end of the line.
    // Returns null when no segment has that id.
    modifiedSegment = null;
    int index = -1;
    LineSegment segmentToModify = null;
    for ( int i = 0; i < LinePath.Count; i++ )
    {
     if ( LinePath[i].ItemId == segmentId )
     {
      index = i;
      segmentToModify = LinePath[i];
      break;
     }
    }

    if ( segmentToModify == null )
     return null;
    var resultClone = this.Clone ();
    resultClone._linePath.Clear ();

    //Add the segments before the modified segment
    if ( index == 0 )
    {
     // At a network end the line may leave with a stub of length 1, then jog, then run the
     // remaining length. A segment of length 1 would end up with length zero.
     if ( resultClone.ConnectionStart.IsNetworkEnd )
     {
      //network end, we can do whatever needed
      resultClone.AddSegment ( segmentToModify.Way, 1 );

      resultClone.AddSegment ( offset >= 0 ? Way.Down : Way.Up, Math.Abs ( offset ) );
      modifiedSegment = resultClone.AddSegment ( segmentToModify.Way, segmentToModify.Length - 1 );
     }
     else
     {
      //normal connection
      switch ( segmentToModify.Direction )
      {
       case Direction.Horizontal:
        var way = offset >= 0 ? Way.Down : Way.Up;
        resultClone.AddSegment ( way, Math.Abs ( offset ) );
        break;
       case Direction.Vertical:
        way = offset >= 0 ? Way.Right : Way.Left;
        resultClone.AddSegment ( way, Math.Abs ( offset ) );
        break;
      }
      modifiedSegment = resultClone.AddSegment ( segmentToModify.Way, segmentToModify.Length );
     }
    }
    else
    {
     //loop over the segments before the modified one  
     for ( int i = 0; i < index; i++ )
     {
      var s = LinePath[i];

      //for the last one we have to adjust the length using the offset
      if ( i == index - 1 )
      {
       resultClone.AddSegment (
        s.Way,
        s.IsPositiveWay ? s.Length + offset : s.Length - offset
       );
      }
      else
      {
       resultClone.AddSegment ( s.Way, s.Length );
      }
     }
     modifiedSegment = resultClone.AddSegment ( segmentToModify.Way, segmentToModify.Length );
    }

    // Both the first and last checks can apply when the path has a single segment, so such a
    // segment gets a jog at each end.
    if ( index == LinePath.Count - 1 ) //last one
    {
     if ( resultClone.ConnectionEnd.IsNetworkEnd )
     {
      // The mirror of the start case: take 1 from the moved segment, jog back by offset, and end
      // with a stub of length 1 at the network end.
      modifiedSegment.AdjustLength ( -1 );

      resultClone.AddSegment (
       offset >= 0 ? Way.Up : Way.Down, Math.Abs ( offset )
      );
      resultClone.AddSegment ( segmentToModify.Way, 1 );
     }
     else
     {
      switch ( segmentToModify.Direction )
      {
       case Direction.Horizontal:
        var way = offset >= 0 ? Way.Up : Way.Down;
        resultClone.AddSegment ( way, Math.Abs ( offset ) );
        break;
       case Direction.Vertical:
        way = offset >= 0 ? Way.Left : Way.Right;
        resultClone.AddSegment ( way, Math.Abs ( offset ) );
        break;
      }
     }
    }
    else
    {
     //loop over the segments after the modified one
     for ( int i = index + 1; i < LinePath.Count; i++ )
     {
      var s = LinePath[i];

      // The segment right after the moved one gets the opposite length change so the rest of the
      // path stays in place.
      if ( i == index + 1 )
      {
       resultClone.AddSegment (
        s.Way,
        s.IsPositiveWay ? s.Length - offset : s.Length + offset
       );
      }
      else
      {
       resultClone.AddSegment ( s.Way, s.Length );
      }
     }
    }

    return resultClone;
   }

   /// <summary>
   /// Returns the line segment whose id is given in the parameter
   /// </summary>
   /// <param name="segmentId">Id of the segment</param>
   /// <returns> the segment whose id is the one given in the parameter</returns>
   public LineSegment GetSegment(ItemId segmentId)
   {
    LineSegment ls = LinePath.Find ( seg => seg.ItemId == segmentId );
    return ls;
   }

   /// <summary>
   /// Disconnects the line from its connection points
   /// </summary>
   public void Disconnect()
   {
    ConnectionStart = null;
    ConnectionEnd = null;
   }

   /// <summary>
   /// Provides a public entry point to allow the model visitor to access the element.
   /// </summary>
   /// <param name="visitor">IFuplaModelVisitor implementer which will visit the element.</param>
   public void Accept(IFuplaModelVisitor visitor)
   {
    // Lines marked deleted are kept in the model but skipped by visitors.
    if ( IsDeleted )
    {
     return;
    }
    visitor.VisitLine ( this );
   }

   /// <summary>
   /// Returns false as the network labels are not part of the model
   /// </summary>
   public bool IsModelInternal
   {
    get { return false; }
   }

#endregion

#region Private/Internal functions

   // Convenience function for adding a segment separately
   private LineSegment AddSegment(Way segmentWay, int segmentLength, ICollection<LineSegment> retList)
   {
    LineSegment lastSegmentOfRetLine = null;
    if ( retList.Count != 0 )
     lastSegmentOfRetLine = retList.Last ();
    LineSegment lineSegment = new LineSegment ( this, segmentWay, segmentLength );
    if ( lastSegmentOfRetLine == null )
     retList.Add ( lineSegment );
    else
    {
     if ( lastSegmentOfRetLine.TryMerge ( lineSegment ) )
     {
      // A merge of opposite ways can cancel out, for example Right 4 followed by Left 4, and a
      // zero-length segment must not stay in the path.
      if ( lastSegmentOfRetLine.Length == 0 )
      {
       // remove line segment
       retList.Remove ( lastSegmentOfRetLine );

       // obtain new last line segment
       lineSegment = retList.LastOrDefault ();
      }
      else
      {
       // line merged change the line segment variable to the existing last line segment
       lineSegment = lastSegmentOfRetLine;
      }
     }
     else
      retList.Add ( lineSegment );
    }
    // Return added line segment
    return lineSegment;
   }

   /// <summary>
   /// Converts two points into one axis-aligned segment; returns false without adding anything when
   /// the points differ in both X and Y. Equal points give a zero-length Right segment, because a
   /// zero difference counts as the positive way.
   /// </summary>
   private bool AddSegment(Point startPos, Point endPos, ICollection<LineSegment> retList)
   {
    Way segmentWay;
    int segmentLength;
    if ( startPos.Y == endPos.Y )
    {
     segmentLength = Math.Abs ( startPos.X - endPos.X );
     segmentWay = ( endPos.X - startPos.X ) >= 0 ? Way.Right : Way.Left;
    }
    else if ( startPos.X == endPos.X )
    {
     segmentLength = Math.Abs ( startPos.Y - endPos.Y );
     // A rising Y is treated as Down, so Down is the positive vertical way in model coordinates
     // (as in LineSegment.IsPositiveWay and GetOffset). For example (3,5)->(3,2) gives Up with length 3.
     segmentWay = ( endPos.Y - startPos.Y ) >= 0 ? Way.Down : Way.Up;
    }
    else
    {
     return false;
    }

    AddSegment ( segmentWay, segmentLength, retList );
    return true;
   }

   private LineSegment AddSegment(Way segmentWay, int segmentLength)
   {
    return AddSegment ( segmentWay, segmentLength, _linePath );
   }

   /// <summary>
   /// Reverts the direction of the line completely.
   /// </summary>
   private void invert()
   {
    // The order is reversed first and each way then flipped, so the path runs from the old end
    // back to the old start. The fields are swapped directly, leaving the points' registrations
    // unchanged.
    LinePath.Reverse ();

    LinePath.ForEach ( lineSegment => lineSegment.InvertWay () );

    var tmp = _connectionStart;
    _connectionStart = _connectionEnd;
    _connectionEnd = tmp;
   }

   /// <summary>
   /// Calculates the new length of the given line segment if it would have been stretched or shrunk by the amount of 
   /// the given offset
   /// </summary>
   /// <param name="segment">segment to stretch or shrink</param>
   /// <param name="isConnectionStart">parameter that indicates whether the given segment is the connection start segment or the connection end segment</param>
   /// <param name="connPointOffset"> New position of the connection point relative to the symbol, as offset of its currently allocated position </param>
   /// <returns>The length of the given line segment, if it would have been stretched or shrunk by the amount of the given offset</returns>
   private static int GetStretchedOrShrunkSegmentLength(LineSegment segment, bool isConnectionStart, Point connPointOffset)
   {
    // The offset is negated for the end point so one formula serves both ends. For example an end
    // point on a Right 5 segment moved by (2,0) gives length 7, and moving the start point by
    // (2,0) gives 3.
    var offset = isConnectionStart ? connPointOffset : new Point () - connPointOffset;
    int newLength = 0;
    switch ( segment.Direction )
    {
     case Direction.Horizontal:
      newLength = segment.IsPositiveWay ? segment.Length - offset.X : segment.Length + offset.X;
      break;
     case Direction.Vertical:
      newLength = segment.IsPositiveWay ? segment.Length - offset.Y : segment.Length + offset.Y;
      break;
    }
    return newLength;
   }

   /// <summary>
   /// Returns the segment that is attached to the given connection point. If the connection point is not
   /// part of this line null is returned.
   /// </summary>
   /// <param name="connPoint">Connection point for which to search for the corresponding line segment.</param>
   /// <param name="isConnectionStart">output parameter that indicates if the returned segment is the start or end segment of the line</param>
   /// <returns> The line segment belonging to the connection point; in case the connection point is not part of this line
   /// null is returned. </returns>
   private LineSegment GetConnectionPointSegment(ConnectionPoint connPoint, out bool isConnectionStart)
   {
    isConnectionStart = false;

    // Matched by ItemId; when both ends share that id, the start wins.
    var cp = EnumerateConnectionPoints ().FirstOrDefault ( cpoint => cpoint.ItemId == connPoint.ItemId );
    if ( cp == null ) return null;

    isConnectionStart = cp == ConnectionStart;

    return isConnectionStart ? LinePath.FirstOrDefault () : LinePath.LastOrDefault ();
   }

   /// <summary>
   /// This function is used to determine which one of the two endpoints should be connected with the other one.
   /// If the two endpoints are on the same position it doesn't matter which one of them we choose.
   /// If they are not on the same position we return the connectionEndPoint.
   /// <param name="startPoint">Determines which one of the endpoints is retrieved</param> 
   /// </summary>
   /// <returns>One of the endpoints or null</returns>
   private ConnectionPoint GetMergeablePoint(bool startPoint)
   {
    // When both ends sit on different positions each end is returned as asked. When they coincide,
    // a construction point is avoided in favour of the other end, so the merged line attaches to a
    // real connection.
    if ( this.ConnectionStart.Position != this.ConnectionEnd.Position )
    {
     return startPoint ? this.ConnectionStart : this.ConnectionEnd;
    }
    if ( !startPoint )
    {
     return this.ConnectionEnd.IsConstructionPoint ? this.ConnectionStart : this.ConnectionEnd;
    }
    return this.ConnectionStart.IsConstructionPoint ? this.ConnectionEnd : this.ConnectionStart;
   }

   /// <summary>
   /// Calculates the end point of the LinePath and compares it with the connection end - debugging purposes only.
   /// </summary>
   public void DebugLinePath(string header, bool alwaysDisplay = false)
   {
    // Throws when either connection point is missing.
    Point endPoint = this.ConnectionStart.Position + this.GetPathEndOffset ();

    if ( !alwaysDisplay && endPoint == this.ConnectionEnd.Position )
     return;
   }

#endregion
  }
 }
