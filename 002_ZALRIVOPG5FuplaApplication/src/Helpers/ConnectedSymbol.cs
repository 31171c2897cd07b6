/*
 * Records the symbol that feeds a network, the network id, the resource point's position and
 * whether the signal reaches the tested point inverted.
 */
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    public class ConnectedSymbol
    {
        public SymbolInfo Symbol { get; private set; }
        public bool Inverted { get; private set; }
        public int NetworkId { get; private set; }
        public Point Position { get; private set; }

        public ConnectedSymbol(SymbolInfo syminfo, ConnectionPoint resourcePt, Point testedPosition, int netid)
        {
            this.Symbol = syminfo;
            // Inversion counts only when the tested position differs from the resource point, so
            // probing the resource point itself gives false.
            this.Inverted = !resourcePt.Position.Equals(testedPosition) && resourcePt.Inverted;
            this.NetworkId = netid;
            this.Position = resourcePt.Position;
        }

        public ConnectedSymbol(SymbolInfo syminfo, ConnectionPoint resourcePt, ConnectionPoint testedPt, int netid)
        {
            this.Symbol = syminfo;
            // Since ^ binds tighter than &&, two inverted ends cancel: with different positions,
            // both inverted gives false and one inverted gives true.
            this.Inverted = !resourcePt.Position.Equals(testedPt.Position) && resourcePt.Inverted ^ testedPt.Inverted;
            this.NetworkId = netid;
            this.Position = resourcePt.Position;
        }
    }
}
