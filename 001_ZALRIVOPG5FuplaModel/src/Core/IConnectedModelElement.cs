/*
 * Displayable, deletable element bound to connection points. ReplaceConnectionPoint swaps a single
 * point for another, while the inherited IConnected members list the points and replace several at
 * once through a map.
 */
using System.Collections.Generic;
using List = System.Collections.Generic.List<object>;
using System.Diagnostics.CodeAnalysis;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Symbols;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	public interface IConnectedModelElement : IDisplayableModelElement, IConnected, ISymbolsContainer, INetworkLabelsContainer, IMacroIdContainer, IDeletable
	{
		ConnectionPoint ReplaceConnectionPoint(ConnectionPoint connectionPoint, ConnectionPoint newConnectionPoint);
	}
}
