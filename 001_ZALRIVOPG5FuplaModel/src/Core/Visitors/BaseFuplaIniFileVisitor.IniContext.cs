/*
 * Parsing state shared by all section handlers during one file visit. It holds the page container,
 * the current page, and per-page collections filled by the list handlers for later network
 * building. Assigning PageContainerId or CurrentPageId wipes every per-page collection and the
 * current page.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    internal partial class BaseFuplaIniFileVisitor
    {
        internal class IniContext
        {
            #region Ctors 
            /// <summary>
            /// The visitor passes its model here as the allocator.
            /// </summary>
            public IniContext(IMacroIdAllocator macroIdAllocator)
            {
                MacroIdAllocator = macroIdAllocator;
            }

            #endregion
            #region Properties and methods
            public IMacroIdAllocator MacroIdAllocator { get; private set; }

            private FuplaId _pageContainerId;
            public FuplaId PageContainerId
            {
                get { return _pageContainerId; }
                set
                {
                    // clearPage also sets _currentPageId to null, so a new container drops the
                    // current page.
                    clearPage();
                    _pageContainerId = value;
                }
            }

            private FuplaId _currentPageId;
            public FuplaId CurrentPageId
            {
                get { return _currentPageId; }
                set
                {
                    // Clearing must come before the assignment, because clearPage nulls
                    // _currentPageId and would erase the new value.
                    clearPage();
                    _currentPageId = value;
                }
            }

            public bool AllowUnconnectedLines = true;

            public Dictionary<string, IniFileSectionHandler> FBoxHandlers = new Dictionary<string, IniFileSectionHandler>();

            public List<VisitorSegment> HLineSegments = new List<VisitorSegment>();
            public List<VisitorSegment> VLineSegments = new List<VisitorSegment>();
            /// <summary>
            /// A set of point pairs, so each segment is recorded only once.
            /// </summary>
            public HashSet<Tuple<Point, Point>> UsedLineSegments = new HashSet<Tuple<Point, Point>>();

            public List<NetworkDefinition> NetworksDefinitions = new List<NetworkDefinition>();

            public List<VisitorProbe> Probes = new List<VisitorProbe>();

            public List<Line> Lines = new List<Line>();
            #endregion

            #region Public methods

            public void Clear()
            {
                // Goes through the setter, so all per-page data and the current page are cleared
                // too.
                PageContainerId = null;
            }
            #endregion

            #region Private methods
            private void clearPage()
            {
                // AllowUnconnectedLines and MacroIdAllocator are left untouched here.
                _currentPageId = null;
                FBoxHandlers.Clear();
                HLineSegments.Clear();
                VLineSegments.Clear();
                UsedLineSegments.Clear();
                NetworksDefinitions.Clear();
                Lines.Clear();
                Probes.Clear();
            }
            #endregion
        }
    }
}
