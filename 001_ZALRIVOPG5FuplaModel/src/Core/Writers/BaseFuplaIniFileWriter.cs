/*
 * Turns a Fupla model into the lines of an INI-style text file by acting as a model visitor: the
 * model drives calls in Begin/item/End order, and this class turns what it is given into
 * "[SECTION]" headers and "key=value" lines in _fileLines. Pages are serialized at once, while
 * comments, connectors, FBoxes, line segments, networks and probes are buffered per item and
 * written as one section in the matching End call, which then empties its buffer. A header visit
 * clears the output, so each full visit yields one file. SaveToFile or SaveToString then emits the
 * gathered lines; derived writers override hooks to add more.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

using ElveRo.PG5.SymbolDB;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Model.Core.Writers;

using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.DataStructures;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Services.Serialization;

using ZALRIVO.PG5.Fupla.Model.Helpers;

namespace ZALRIVO.PG5.Fupla.Model.Core.Writers
{
    /// <summary>
    /// Base class of FBX-file-writers.
    /// </summary>
	internal class BaseFuplaIniFileWriter : IFuplaModelVisitor
	{
        #region Fields


        /// <summary>
        /// Output buffer, one entry per line; derived writers append to it directly and both save
        /// methods read it in order.
        /// </summary>
        protected List<String> _fileLines = new List<String>();

        protected IReportSender _reportSender;
        protected IFuplaModel _model;
        protected SymbolDataBase _symbolDb;
        protected INetworkLabelManager networkLabelMgr;

        /// <summary>
        /// Shared scratch builder for the format helpers; each helper clears it first, so a
        /// returned string must be taken before the next helper call reuses it.
        /// </summary>
        StringBuilder _sb = new StringBuilder();
        private List<FBox> _fboxList = new List<FBox>();

        private List<Network> _networks = new List<Network>();
        private List<Comment> _comments = new List<Comment>();
        private List<Connector> _connectors = new List<Connector>();
        private List<Probe> _probes = new List<Probe>();

        // consolidate horizontals
        private HashSet<Tuple<Point, Point>> _horizontalSegments = new HashSet<Tuple<Point, Point>>(new SegmentComparer());
        // consolidate verticals
        private HashSet<Tuple<Point, Point>> _verticalSegments = new HashSet<Tuple<Point, Point>>(new SegmentComparer());
        #endregion


        #region Constructor

        public BaseFuplaIniFileWriter(IFuplaModel model,
                                      SymbolDataBase symbolDb, 
                                      INetworkLabelManager networkLabelMgr,
                                      IReportSender reportSender)
        {
            _model = model;
            _symbolDb = symbolDb;
            this.networkLabelMgr = networkLabelMgr;
            _reportSender = reportSender;                       
        }
        #endregion


        #region public methods

        /// <summary>
        /// Returns false without throwing when the target folder does not exist or any write fails;
        /// an existing file is overwritten (append is false) using the encoding for codePage.
        /// </summary>
        public bool SaveToFile(String fileName, int codePage)
        {
            var fi = new FileInfo(fileName);
            if(fi.Directory != null && fi.Directory.Exists == false)
            {
                return false;
            }
            try
            {
                StreamWriter writer = new StreamWriter(fileName, false, Encoding.GetEncoding(codePage));
                foreach (string line in this._fileLines)
                {
                    writer.WriteLine(line);
                }
                writer.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Every line, the last one too, gets a line terminator from AppendLine, the same shape
        /// SaveToFile produces.
        /// </summary>
        public String SaveToString()
        {
            var sb = new StringBuilder();
            foreach (var line in _fileLines)
            {
                sb.AppendLine(line);
            }
            string altContent = sb.ToString();
            return altContent;
        }

        #endregion

        #region Visitor implementation

        public virtual void VisitHeader(FuplaFileHeader header)
        {
            // A header starts a new file, so lines left over from an earlier visit are dropped
            // here.
            _fileLines.Clear();
        }

        public virtual void VisitHeader(TemplateFileHeader header)
        {
            _fileLines.Clear();
        }

        public virtual void VisitBlocksBegin()
        {            
        }

        public virtual void VisitBlock(FuplaBlock block)
        {            
        }

        public virtual void VisitBlocksEnd()
        {            
        }
        
        public virtual void VisitPagesBegin()
        {
        }

        public virtual void VisitPage(FuplaPage page)
        {
            // Pages are not buffered: each visited page becomes its own section right away, in
            // visit order.
            serializeAndFeedLines(page, new FuplaPage.FuplaPageFormatter(), _fileLines);
        }

        public virtual void VisitPagesEnd()
        {
        }

        #region Comments

        public virtual void VisitCommentsBegin()
        {
        }

        public virtual void VisitComment(Comment comment)
        {
            _comments.Add(comment);
        }
                
        public virtual void VisitCommentsEnd()
        {
            // No section header is written when no comments were visited; keys are numbered Text0,
            // Text1, ... in visit order.
            if(_comments.Count != 0)
            {
                _fileLines.Add(formatSectionName("COMMENT"));

                int i = 0;
                foreach(Comment comment in _comments)
                {
                    string fmt = CommentParser.FormatComment(comment);
                    _fileLines.Add(formatKeyValue("Text" + i++, fmt));
                }
                // Emptying the buffer keeps a second visit from writing these comments again.
                _comments.Clear();
            }
        }
        #endregion

        #region Connectors
        public virtual void VisitConnectorsBegin()
        {
        }
        
        public virtual void VisitConnector(Connector connector)
        {
            _connectors.Add(connector);
        }
        
        public virtual void VisitConnectorsEnd()
        {
            if(!_connectors.Any())
            {
                return;
            }

            _fileLines.Add(formatSectionName("CONNS"));

            int i = 0;
            String rawInfo;
            Report report;
            foreach (Connector connector in _connectors)
            {
                // A connector that fails to format is skipped, raising its report only when one
                // was returned; i advances only on success, so keys stay gap-free (Conn0, Conn1,
                // ...).
                if (!ConnectorParser.FormatConnector(connector, out rawInfo, out report))
                {
                    if (report != null)
                    {
                        _reportSender.ThrowReport(report);
                    }
                }
                else
                {
                    _fileLines.Add(formatKeyValue("Conn" + i++, rawInfo));
                }
            }
            _connectors.Clear();
        }

        #endregion

        #region FBoxes
        public virtual void VisitFBoxesBegin()
        {
        }
        
        public virtual void VisitFBox(FBox fBox)
        {
            _fboxList.Add(fBox);
        }

        public virtual void VisitFBoxesEnd()
        {
            if(!_fboxList.Any())
            {
                return;
            }
            
            // The section first lists each FBox name as an empty "Name=" entry, and only then adds
            // one serialized section per FBox, in the same order.
            _fileLines.Add(formatSectionName("FBOX"));

            foreach (FBox fbox in _fboxList)
            {
                _fileLines.Add(fbox.Name + "=");
            }

            foreach (FBox fbox in _fboxList)
            {
                serializeAndFeedLines(fbox, new FBox.FBoxFormatter(_reportSender), _fileLines);        
            }
            _fboxList.Clear();                     
        }

        #endregion

        #region Lines

        public virtual void VisitLinesBegin()
        {                        
        }

        public virtual void VisitLine(Line line)
        {
            // simply collect the segments...  
            LineHelper.ComputeSegmentsAbsCoord(line, ref _horizontalSegments, ref _verticalSegments, true);            
        }

        public virtual void VisitLinesEnd()
        {
            var consolidatedSegments = new List<Tuple<Point, Point>>();
            if(_horizontalSegments.Count != 0)
            {
                // ... then order by Y-coord in order to group the segments by their Y-coord...
                var groupedByY = _horizontalSegments.OrderBy(t => t.Item1.Y).ThenBy(t => t.Item1.X).GroupBy(t => t.Item1.Y);               
                
                _fileLines.Add(formatSectionName("HLINE"));

                int i = 0;
                foreach (var yGroup in groupedByY)
                {
                    // The list is reused for each Y row, so it must be emptied before building
                    // that row's merged segments.
                    consolidatedSegments.Clear();
                    Tuple<Point, Point> current = null;
                    foreach (Tuple<Point, Point> segment in yGroup)
                    {
                        if(current != null)
                        {
                            // Merging needs an exact match of the previous end X with the next
                            // start X; for example (0,5)-(10,5) and (10,5)-(20,5) become
                            // (0,5)-(20,5), while (0,5)-(10,5) and (12,5)-(20,5) stay separate.
                            if(current.Item2.X == segment.Item1.X)
                            {
                                // The merged tuple replaces the previous one so the row holds one
                                // longer segment, and it becomes current so a third touching
                                // segment keeps extending it.
                                consolidatedSegments.Remove(current);
                                current = Tuple.Create(current.Item1, segment.Item2);
                                consolidatedSegments.Add(current);                                
                                continue;
                            }                            
                        }
                        consolidatedSegments.Add(segment);
                        current = segment;
                    }
                    // Each Y row yields one key H0, H1, ... whose value starts with the Y
                    // coordinate followed by the row's X ranges.
                    _fileLines.Add(formatKeyValue("H" + i++, formatSegmentGroup(yGroup.Key, consolidatedSegments, true)));
                }
                _horizontalSegments.Clear();
            }

            if(_verticalSegments.Count != 0)
            {
                // Vertical segments are not merged; they are only grouped by X and written one key
                // per column, sorted by start then end Y.
                var groupedByX = _verticalSegments.OrderBy(t => t.Item1.X).ThenBy(t => t.Item1.Y).ThenBy(t => t.Item2.Y).GroupBy(t => t.Item2.X);
                _fileLines.Add(formatSectionName("VLINE"));
                int i = 0;
                foreach (var xGroup in groupedByX)
                {
                    _fileLines.Add(formatKeyValue("V" + i++, formatSegmentGroup(xGroup.Key, xGroup, false)));
                }
                _verticalSegments.Clear();
            }
        }
        #endregion

        #region Networks
        
        public virtual void VisitNetworksBegin()
        {                                    
        }

        public virtual void VisitNetwork(Network network)
        {            
            // networks w/o connection points are completely detached, so we don't need to save them in the FBox file
            if (network.ConnectionPointCount != 0)
            {
                _networks.Add(network);
            }           
        }

        public virtual void VisitNetworksEnd()
        {
            if(_networks.Count != 0)
            {
                _fileLines.Add(formatSectionName("NETWORK"));

                // Networks are grouped by label; each unlabelled network gets its own entry, and
                // each labelled group is written as one combined entry.
                var linkedNetworks = NetworkHelper.GroupNetworks(_networks);                
                int i = 0;

                Report report;
                String content;
                foreach (var kvp in linkedNetworks.Enumerate())
                {
                    if(kvp.Key == LabelId.NONE)
                    {
                        foreach (Network network in kvp.Value)
                        {
                            // A failed network is reported and skipped; i is not advanced, so N
                            // keys stay consecutive.
                            if(!NetworkParser.FormatNetwork(network, _symbolDb, out content, out report))
                            {
                                _reportSender.ThrowReport(report);
                                continue;
                            }
                            _fileLines.Add(formatKeyValue("N" + i++, content));
                        }
                    }
                    else if(NetworkParser.FormatLinkedNetworks(kvp, _symbolDb, out content, out report) == false)
                    {
                        _reportSender.ThrowReport(report);
                        continue;
                    }
                    else
                    {
                        _fileLines.Add(formatKeyValue("N" + i++, content));
                    }
                }
                _networks.Clear();
            }
        }
        #endregion

        #region Resources
        public virtual void VisitResourcesBegin()
        {
        }

        public virtual void VisitSymbolResources(SymbolDataBase symbolDataBase)
        {

        }

        public virtual void VisitNetworkLabelResource(NetworkLabelReference labelRef)
        {
            // only supported by templates
        }
        
        public virtual void VisitResourcesEnd()
        {        
        }

        public virtual void VisitDbContent(SymbolDataBase symbolDataBase)
        {
        }

        public virtual void VisitTextContent(SymbolDataBase symbolDataBase)
        {
        }

        public virtual void VisitTagContent(SymbolDataBase symbolDataBase)
        {
            // nothing to do
        }

        #endregion

        #region Probes
        public virtual void VisitProbesBegin()
        {         
        }

        public virtual void VisitProbe(Probe probe)
        {
            _probes.Add(probe);
        }
        
        public virtual void VisitProbesEnd()
        {
            if(!_probes.Any())
            {
                return;
            }

            _fileLines.Add(formatSectionName("PROBES"));

            int i = 0;
            String rawInfo;
            Report report;
            foreach (Probe probe in _probes)
            {
                // Formatting probes also needs the model, passed as _model; failures are handled
                // as for connectors, reporting only when a report exists and never leaving a gap
                // in the Probe keys.
                if (!ProbeParser.FormatProbe(probe, _model, out rawInfo, out report))
                {
                    if (report != null)
                    {
                        _reportSender.ThrowReport(report);
                    }
                }
                else
                {
                    _fileLines.Add(formatKeyValue("Probe" + i++, rawInfo));
                }
            }
            _probes.Clear();
        }
        #endregion
        #endregion

        protected string formatSectionName(string sectionName)
        {
            _sb.Clear();
            return _sb.Append("[").Append(sectionName).Append("]").ToString();
        }

        protected string formatKeyValue(KeyValuePair<String, String> kvp)
        {
            return formatKeyValue(kvp.Key, kvp.Value);
        }

        protected string formatKeyValue(String key, String value)
        {
            _sb.Clear();
            return _sb.Append(key).Append("=").Append(value).ToString();
        }

        /// <summary>
        /// Runs a formatter that fills a section name and key/value pairs, then appends "[name]"
        /// and one "key=value" line per pair to target in the dictionary's enumeration order.
        /// </summary>
        protected void serializeAndFeedLines(object source, IIniFormatter formatter, List<string> target)
        {
            String rawSectionName;
            var keyValues = new Dictionary<string, string>();
            
            formatter.Serialize(source, out rawSectionName, keyValues, _model);
            collectSection(rawSectionName, keyValues, target);
        }

        protected void collectSection(String sectionName, Dictionary<string, string> keyValues, ICollection<string> target)
        {
            target.Add(formatSectionName(sectionName));
            foreach(KeyValuePair<string, string> kvp in keyValues)
            {
                target.Add(formatKeyValue(kvp));
            }
        }

        #region helpers

        /// <summary>
        /// Builds "fixed p1 p2" for the first segment and ")p1 p2" for each one after, using X
        /// values for horizontal and Y values for vertical segments; for Y=5 with ranges 0-20 and
        /// 30-40 the result is "5 0 20)30 40".
        /// </summary>
        private String formatSegmentGroup(int fixedCoord, IEnumerable<Tuple<Point, Point>> segments,
                                           bool horizontalSegments)
        {
            _sb.Clear();
            var first = true;
            foreach (var seg in segments)
            {
                int p1, p2;
                if (horizontalSegments)
                {
                    p1 = seg.Item1.X;
                    p2 = seg.Item2.X;
                }
                else
                {
                    p1 = seg.Item1.Y;
                    p2 = seg.Item2.Y;
                }
                if (first)
                {
                    _sb.AppendFormat("{0} {1} {2}", fixedCoord, p1, p2);
                    first = false;

                }
                else
                {
                    _sb.AppendFormat("){0} {1}", p1, p2);
                }
            }
            return _sb.ToString();
        }

        /// <summary>
        /// Segments are equal only when start equals start and end equals end, so (A,B) and (B,A)
        /// count as different segments.
        /// </summary>
        private class SegmentComparer : IEqualityComparer<Tuple<Point, Point>>
        {
            public bool Equals(Tuple<Point, Point> x, Tuple<Point, Point> y)
            {
                if(ReferenceEquals(x, y))
                {
                    return true;
                }

                // order of seg_points is important!
                return x.Item1.Equals(y.Item1) && x.Item2.Equals(y.Item2);
            }
            
            public int GetHashCode(Tuple<Point, Point> obj)
            {
                // unchecked lets the multiply by 397 wrap on overflow instead of throwing, mixing
                // both point hashes in order.
                unchecked
                {
                    var result = obj.Item1.GetHashCode();
                    result = (result * 397) ^ obj.Item2.GetHashCode();
                    return result;
                }
            }
        }
        #endregion
    }
}
