using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Model.Core.SymbolHandling;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.Utils;
using ZALRIVO.PG5.Fupla.Model.Core.Reports;
using ZALRIVO.PG5.Fupla.Services.Reporting;

namespace ZALRIVO.PG5.Fupla.Model.Core.Test
{
}
