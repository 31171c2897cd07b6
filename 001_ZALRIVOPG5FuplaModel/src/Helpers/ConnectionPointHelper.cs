/*
 * Answers three questions about connection points: whether two network media types may be joined,
 * whether two IO types match, and which way the line segment touching a point runs. In both type
 * checks, UNKNOWN on either side counts as a match. The way lookup walks the lines attached to the
 * point and uses LineHelper.EnumerateSegmentInfo to find the segment that carries it.
 */
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
	public class ConnectionPointHelper
	{
		/// <summary>
		/// Each pair is listed once; AreCompatible tests both orders, so TwistedPair with Radio and
		/// Radio with TwistedPair both pass.
		/// </summary>
		private static List<Tuple<NetworkMediaType, NetworkMediaType>> networkMediaTypeCompatibilities = new List<Tuple<NetworkMediaType, NetworkMediaType>>()
		{
			new Tuple<NetworkMediaType, NetworkMediaType>(NetworkMediaType.TwistedPair, NetworkMediaType.Radio)
		};

		public static bool AreCompatible(NetworkMediaType networkMediaTypeA, NetworkMediaType networkMediaTypeB)
		{
			if(networkMediaTypeA == NetworkMediaType.UNKNOWN || networkMediaTypeB == NetworkMediaType.UNKNOWN)
				return true;
			else if(networkMediaTypeA == networkMediaTypeB)
				return true;
			else
				return networkMediaTypeCompatibilities.Any(compat => (compat.Item1 == networkMediaTypeA && compat.Item2 == networkMediaTypeB) ||
						(compat.Item1 == networkMediaTypeB && compat.Item2 == networkMediaTypeA));

		}

		public static bool AreSimilar(NetworkIoType networkIoTypeA, NetworkIoType networkIoTypeB)
		{
			if(networkIoTypeA == NetworkIoType.UNKNOWN || networkIoTypeB == NetworkIoType.UNKNOWN)
				return true;
			else if(networkIoTypeA == networkIoTypeB)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Compute the segment way from the root line of the line containing the ConnectionPoint
		/// </summary>
		/// <param name="connectionPoint"></param>
		/// <param name="segmentWay"></param>
		/// <returns></returns>
		public static bool GetLineSegmentWayFromPoint(ConnectionPoint connectionPoint, out Way segmentWay)
		{
			segmentWay = Way.UP;	// Initialized, not used in this case.
			foreach(Line line in connectionPoint.ConnectedElements.EnumerateElements<Line>())
			{
				if(line.EnumerateConnectionPoints().Contains(connectionPoint))
				{
					foreach(LineSegmentInfo segment in LineHelper.EnumerateSegmentInfo(line, true))
					{
						if(segment.ConnectionPoints.Contains(connectionPoint))
						{
							// The way is read from the start's side, so it is flipped when the
							// point is not the line's ConnectionStart.
							segmentWay = (connectionPoint == line.ConnectionStart) ? segment.Segment.Way : LineSegment.GetOppositeWay(segment.Segment.Way);
							return true;
						}
					}
				}
			}
			// Reached when no attached line has a segment carrying this point; segmentWay then
			// stays UP.
			return false;
		}
	}
}
