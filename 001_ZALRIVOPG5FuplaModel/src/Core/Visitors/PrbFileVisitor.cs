/*
 * Reads a probe (PRB) ini file and attaches its probes to one program page of the model.
 * VisitBegin takes the file name without its extension as the key for the fup section. Sections
 * prefixed "PROBE__BL_" are parsed into probe definitions. The section whose name starts with that
 * key gives, through POSITION, the page that receives them. VisitEnd inserts all collected probes
 * into that page, and free text lines are ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;
using ZALRIVO.PG5.Fupla.Model;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
    /// <summary>
    /// IniFileVisitor for visiting contents of PRB files
    /// </summary>
    public class PrbFileVisitor : Services.Serialization.IIniFileVisitor
    {
        #region Private constants
        /// <summary>
        /// Section prefix, POSITION key and probe-list key recognized in the ini file.
        /// </summary>
        private const string PRB_SECTION_PROBE_PREFIX = "PROBE__BL_";
        private const string PRB_POSITION = "POSITION";
        private const string PRB_PROBE_LIST = "ProbeList";
        #endregion

        #region Private fields
        private List<VisitorProbe> _parsedProbes = new List<VisitorProbe>();
        /// <summary>
        /// Set from the visited file name in VisitBegin; used as a case-insensitive prefix to find
        /// the fup section.
        /// </summary>
        private string _fupSectionName;
        private IFuplaModel _model;
        private IReportSender _reportSender;
        #endregion

        #region Public properties
        /// <summary>
        /// Saved page ID where probes are located
        /// </summary>
        public FuplaId SavedCurrentPageId { get; private set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="model">The model where the Probe objects should be added.</param>
        /// <param name="reportSender">interface for reporting</param>
        public PrbFileVisitor(IFuplaModel model, IReportSender reportSender)
        {
            _model = model;       
            _reportSender = reportSender;

            // 0 means no target page; it stays 0 unless a fup section gives a valid POSITION.
            SavedCurrentPageId = 0;
        }
        #endregion

        #region IIniFileVisitor
        /// <summary>
        /// To be called before visiting contents of a file.
        /// </summary>
        /// <param name="fileName">File name from which the contents have to be read.</param>
        public void VisitBegin(string fileName)
        {
            FileInfo fileInfo = new FileInfo(fileName);
            // Example: "Main.prb" gives "Main", so a section named "Main" or "MAIN_x" counts as
            // the fup section.
            _fupSectionName = Path.GetFileNameWithoutExtension(fileInfo.Name);
        }

        /// <summary>
        /// Visit Ini section.
        /// </summary>
        /// <param name="section">The name of the Ini section.</param>
        /// <param name="keyValues">The contents of the section as key-value pairs.</param>
        public void VisitSection(string section, Dictionary<string, string> keyValues)
        {
            // Probe sections are tried first; only a section they reject can be taken as the fup
            // section.
            if (visitProbeSection(section, keyValues))
                return;

            visitFupSection(section, keyValues);
        }

        /// <summary>
        /// Visits text lines.
        /// </summary>
        /// <param name="line">Text line to be processed.</param>
        public void VisitTextLine(string line)
        {
            // prb files don't have free text lines
        }

        /// <summary>
        /// To be called at the end of visiting contents of a file.
        /// </summary>
        public void VisitEnd()
        {
            // Probes go only to SavedCurrentPageId. If that ID does not resolve to a FuplaPage,
            // the collected probes are not inserted.
            if (_parsedProbes.Count != 0)
            {
                FuplaPage fupPage = _model.GetElement(SavedCurrentPageId) as FuplaPage;
                if (fupPage != null)
                {
                    NetworkHelper.InsertProbes(fupPage, _parsedProbes);

                }
            }
        }

        /// <summary>
        /// Specifies whether text lines should be visited.
        /// </summary>
        public bool VisitTextLines
        {
            get { return false; }
        }
        #endregion

        #region PRB specific
        /// <summary>
        /// Returns true for any section with the probe prefix, even when it has no ProbeList or its
        /// page cannot be resolved, so such sections are never tried as fup sections. The resolved
        /// page ID only decides whether the section's probes are read at all.
        /// </summary>
        private bool visitProbeSection(string sectionName, Dictionary<string, string> keyValues)
        {
            //ignore other sections
            if (!sectionName.StartsWith(PRB_SECTION_PROBE_PREFIX))
                return false;

            string prbProbeList;
            if (keyValues.TryGetValue(PRB_PROBE_LIST, out prbProbeList))
            {
                // Example: "PROBE__BL_12_3" leaves "12_3" for getPageId.
                string blockPageIdentifier = sectionName.Remove(0, PRB_SECTION_PROBE_PREFIX.Length);
                FuplaId pageId = getPageId(blockPageIdentifier);
                if (pageId == 0)
                {
                    return true;
                }

                // Probes are separated by ';', and empty pieces from doubled or trailing
                // separators are dropped.
                string[] probes = prbProbeList.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string probe in probes)
                {
                    Point startingPoint;
                    Point endingPoint;
                    ProbeFileValues.DisplayFormat displayFormat;
                    int cycleTime;
                    Report report;
                    // A probe that fails to parse is reported when a sender exists and skipped;
                    // the rest of the list is still read.
                    if (!ProbeParser.ParseProbe(probe, out startingPoint, out endingPoint, out displayFormat, out cycleTime, out report))
                    {
                        if (_reportSender != null)
                            _reportSender.ThrowReport(report);
                        continue;
                    }

                    _parsedProbes.Add(new VisitorProbe(startingPoint, endingPoint, displayFormat, cycleTime));
                }
            }
            return true;
        }

        private bool visitFupSection(string sectionName, Dictionary<string, string> keyValues)
        {
            //ignore other sections
            if (!sectionName.StartsWith(_fupSectionName, StringComparison.InvariantCultureIgnoreCase))
                return false;

            string fupPosition;
            if (keyValues.TryGetValue(PRB_POSITION, out fupPosition))
            {
                // A later matching section with a POSITION key overwrites the earlier page ID.
                SavedCurrentPageId = getPageId(fupPosition);
            }

            return true;
        }

        /// <summary>
        /// Turns "block_position" into a page ID, with '_' or '-' as the separator, and returns 0
        /// on any failure. Example: "12-3" finds the first block whose SymbolId is 12. It then
        /// takes the page at index 3 among that block's Program, NCC and NCCChange pages, in
        /// enumeration order.
        /// </summary>
        private FuplaId getPageId(string pageIdentification)
        {
            if (string.IsNullOrEmpty(pageIdentification))
                return 0;
            
            string[] pageIdentificationValues = pageIdentification.Split(new char[] { '_', '-' }, StringSplitOptions.RemoveEmptyEntries);
            if (pageIdentificationValues.Length != 2)
                return 0;
            
            int blockSymbolId, pagePosition;
            if (!int.TryParse(pageIdentificationValues[0], out blockSymbolId))
                return 0;
            if (!int.TryParse(pageIdentificationValues[1], out pagePosition))
                return 0;

            FuplaBlock block = _model.EnumerateElements<FuplaBlock>().FirstOrDefault(bl => bl.SymbolId == blockSymbolId);
            if (block == null)
                return 0;

            // Pages of other types are not counted, so the position indexes only these three
            // kinds.
            List<FuplaPage> pages = _model.EnumerateElements<FuplaPage>(block.Id).Where(pge => pge.PageType == Services.PageType.Program || pge.PageType == Services.PageType.NCC || pge.PageType == Services.PageType.NCCChange).ToList();

            if (pagePosition < 0 || pagePosition >= pages.Count)
                return 0;

            FuplaPage page = pages[pagePosition] as FuplaPage;

            return page == null ? 0 : page.Id;
        }
        #endregion

        #region Report sending
        /// <summary>
        /// Forwards the report when a sender is present; with no sender the report is dropped.
        /// </summary>
        private void sendReport(Report report)
        {
            if (_reportSender == null)
                return;

            _reportSender.ThrowReport(report);
        }
        #endregion
    }
}
