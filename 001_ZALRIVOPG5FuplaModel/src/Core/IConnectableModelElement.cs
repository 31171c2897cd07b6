/*
 * Surface element that offers connection points. It exposes a deletable list of points and a
 * single ConnectionPoint, gives the network media type of a given point and computes each point's
 * position. It also flags IsMonoConnection and AllowsMultipleConnectedOutputs.
 */
using System.Diagnostics.CodeAnalysis;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Symbols;

namespace ZALRIVO.PG5.Fupla.Model.Core
{
	public interface IConnectableModelElement : ISurfaceModelElement, ISymbolsContainer, INetworkLabelsContainer, IMacroIdContainer
	{
		#region Properties

		bool HasFaceText { get; }

		bool IsMonoConnection { get; }

		DeletableElementList<ConnectionPoint> ConnectionPoints { get; }

		ConnectionPoint ConnectionPoint { get; }

		#endregion

		#region Methods

		NetworkMediaType GetDynamicNetworkMediaType(ConnectionPoint connPt);

		Point ComputePosition(ConnectionPoint connPoint);

		bool AllowsMultipleConnectedOutputs { get; }

		#endregion
	}
}
