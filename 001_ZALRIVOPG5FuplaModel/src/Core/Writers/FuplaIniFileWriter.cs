/*
 * Writes a Fupla model out as INI-style lines by visiting it, and each visit appends its section
 * to the inherited _fileLines list. The header and blocks go through their nested formatters, and
 * the symbol data sections are filled by FuplaImporter. Network labels are buffered across visits
 * until VisitResourcesEnd writes them as one LABELLIST section, so every label visit must come
 * before that call.
 */
using System.Collections.Generic;
using ElveRo.PG5.Importer;
using ElveRo.PG5.SymbolDB;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services.ReportHandling;

namespace ZALRIVO.PG5.Fupla.Model.Core.Writers {
    internal class FuplaIniFileWriter : BaseFuplaIniFileWriter {
        /// <summary>
        /// Buffer of labels seen since the last VisitResourcesEnd; it grows by one per label visit
        /// and is emptied once the list is written.
        /// </summary>
        private readonly List<NetworkLabelReference> labels = new List<NetworkLabelReference>();

        public FuplaIniFileWriter(IFuplaModel model, SymbolDataBase symbolDb, INetworkLabelManager networkLabelMgr,
                                  IReportSender reportSender)
            : base(model, symbolDb, networkLabelMgr, reportSender) {
        }

        public override void VisitHeader(FuplaFileHeader header) {
            // Unlike VisitBlock, this runs the base visit before appending the FILEHEADER section.
            base.VisitHeader(header);

            serializeAndFeedLines(header, new FuplaFileHeader.FuplaFileHeaderFormatter(), _fileLines);
        }

        public override void VisitBlock(FuplaBlock block) {
            serializeAndFeedLines(block, new FuplaBlock.FuplaBlockFormatter(), _fileLines);
        }

        public override void VisitSymbolResources(SymbolDataBase symbolDataBase) {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            var ini = new FuplaImporter();
            ini.SaveResources(symbolDataBase, ref keyValues);
            // A section whose importer produced no keys is left out entirely; the same holds for
            // DBCONTENTS and TEXTCONTENTS.
            if (keyValues.Count > 0) {
                collectSection("RESOURCES", keyValues, _fileLines);
            }
        }

        public override void VisitNetworkLabelResource(NetworkLabelReference labelRef) {
            labels.Add(labelRef);
        }

        public override void VisitResourcesEnd() {
            if (labels.Count > 0) {
                _fileLines.Add(formatSectionName("LABELLIST"));
                _fileLines.Add(formatKeyValue("Count", labels.Count.ToString()));
                // With two buffered labels this yields a LABELLIST header, Count=2, then
                // LABELNAME0 and LABELNAME1 in visit order.
                int i = 0;
                foreach (var nwLabelRef in labels) {
                    _fileLines.Add(formatKeyValue("LABELNAME" + i++, LabelParser.FormatLabel(nwLabelRef)));
                }
                // Clearing stops a later resources pass from writing the same labels again.
                labels.Clear();
            }
        }

        public override void VisitDbContent(SymbolDataBase symbolDataBase) {

            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            var ini = new FuplaImporter();
            ini.SaveDbContent(symbolDataBase, ref keyValues);
            if (keyValues.Count > 0) {
                collectSection("DBCONTENTS", keyValues, _fileLines);
            }
        }

        public override void VisitTextContent(SymbolDataBase symbolDataBase) {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();
            var ini = new FuplaImporter();
            ini.SaveTextContent(symbolDataBase, ref keyValues);
            if (keyValues.Count > 0) {
                collectSection("TEXTCONTENTS", keyValues, _fileLines);
            }
        }
    }
}
