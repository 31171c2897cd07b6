/*
 * Declares two internal enums numbered from zero, each with an alias that shares a value with
 * another member.
 */
using ZALRIVO.PG5.Fupla.Model.Core.NetworkLabelHandling;
using ZALRIVO.PG5.Fupla.Model.Core.Serialization;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Reporting;
using ZALRIVO.PG5.Fupla.Services.Utils;

namespace ZALRIVO.PG5.Fupla.Model.Core.Visitors
{
	internal enum EventType
	{
		HSegment = 0,
		/// <summary>
		/// Segment equals HSegment, so the two compare equal and one switch cannot list both.
		/// </summary>
		Segment = HSegment,
		VSegment = 1,
		NetworkPoint = 2,
		ConnectionPoint = 3
	}

	internal enum PrbSweepEventType
	{
		NetworkConnectionPoint = 0,
		/// <summary>
		/// Alias of NetworkConnectionPoint, also zero.
		/// </summary>
		ConnectionPoint = NetworkConnectionPoint,
		NetworkHSegment = 1,
		NetworkVSegment = 2,
		Probe = 3
	}
}
