using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ElveRo.PG5.SymbolDB;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Utils;


namespace ZALRIVO.PG5.Fupla.Services.Helpers.Test
{
}
