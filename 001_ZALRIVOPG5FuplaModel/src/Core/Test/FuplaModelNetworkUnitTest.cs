using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.SymbolHandling;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Utils;
using NUnit.Framework;
using ElveRo.PG5.SymbolDB;

namespace ZALRIVO.PG5.Fupla.Model.Core.Test
{
}
