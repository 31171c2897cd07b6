using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Services.Utils;
using ZALRIVO.PG5.Fupla.Services.Utils.MacroUtils;
using NUnit.Framework;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.Reporting;

namespace ZALRIVO.PG5.Fupla.Model.Fbox.Test
{
}
