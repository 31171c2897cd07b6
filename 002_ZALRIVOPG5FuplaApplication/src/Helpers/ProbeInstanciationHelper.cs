using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.Helpers;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Helpers;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
	/// <summary>
	/// Helper to manage Probe instanciation inside IFuplaModels. 
	/// </summary>
	public class ProbeInstanciationHelper
	{
		#region public properties

		/// <summary>
		/// Probe offset from its connection point: 3 units in X and Y, direction set by the pin
		/// side and connection state.
		/// </summary>
		private const int PROBE_X_OFFSET = 3;
		private const int PROBE_Y_OFFSET = 3;

		/// <summary>
		/// Check whether a Probe can be instanciated on tested point
		/// </summary>
		/// <param name="model">the model where test must occur</param>
		/// <param name="testedElementId">the Id of the tested element (ConnectableModelElement or Network)</param>
		/// <param name="clickPosition">the test position</param>
		/// <returns>whether the probe can be instanciated</returns>
		public static bool EvaluateProbePoint(IFuplaModel model, FuplaId testedElementId, Point clickPosition)
		{
			//
			//Check if clickPosition points to a connection point
			//
			IConnectableModelElement connectableElement = ((IFuplaContainer)model).GetElement<IConnectableModelElement>(testedElementId);
			// Once the id resolves to a connectable element, a miss on its points returns false
			// without trying the id as a Line.
			if (connectableElement != null)
			{
				foreach (ConnectionPoint connect in connectableElement.ConnectionPoints)
				{
					// Only network-end points qualify here, yet CreateProbe accepts any point at
					// the same position, so the two checks differ.
					if (connect.IsNetworkEnd && connect.Position == clickPosition)
						return true;
				}
				//
				//Unknown Connection point
				//
				return false;
			}
			//
			//Check if clickPosition points to a network element
			//
			Line network = ((IFuplaContainer)model).GetElement<Line>(testedElementId);
			// Any click on a line element is accepted; no segment direction is checked here.
			if (network != null)
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// Create a new probe in context model
		/// </summary>
		/// <param name="model">the model that must contain this probe</param>
		/// <param name="testedElementId">the element id under which probe must be added</param>
		/// <param name="clickPosition">the position of probe</param>
		/// <param name="defaultFormat">the default display format of values</param>
		/// <param name="nbDecimals">the default number of decimals</param>
		/// <param name="containerId">out: the id of the container the Probe is attached to</param>
		/// <returns>the created probe or null</returns>
		public static Probe CreateProbe(IFuplaModel model, FuplaId testedElementId, Point clickPosition, ProbeFileValues.DisplayFormat defaultFormat, int nbDecimals, out FuplaId containerId)
		{
			containerId = 0;
			IConnectableModelElement connectableElement = ((IFuplaContainer)model).GetElement<IConnectableModelElement>(testedElementId);
			if (connectableElement != null)
			{
				foreach (ConnectionPoint connect in connectableElement.ConnectionPoints)
				{
					// Exact position match; the first matching connection point wins.
					if (connect.Position == clickPosition)
					{
						containerId = testedElementId;
						// Output pins push the probe right and input pins push it left by
						// PROBE_X_OFFSET; a connected pin also lifts it by PROBE_Y_OFFSET so it
						// clears the wire. Example: output pin at (10,20), connected, gives
						// (13,17).
						Point p = new Point(connect.IsOutput ? (clickPosition.X + PROBE_X_OFFSET) : (clickPosition.X - PROBE_X_OFFSET), connect.IsConnected ? (clickPosition.Y - PROBE_Y_OFFSET) : (clickPosition.Y));
						ProbeFileValues.DisplayFormat fmt = GetProbeDisplayFormat(connect.MediaType, defaultFormat);
						Probe pb = model.CreateProbe(p, fmt, nbDecimals, connect);
						InstanciationContext context = new InstanciationContext(model, testedElementId);
						ShiftProbeToNearestFreeRect(context, pb);
						return pb;
					}
				}
			}
			//
			//Check if clickPosition points to a network element
			//
			Line network = ((IFuplaContainer)model).GetElement<Line>(testedElementId);
			if (network != null)
			{
				// Only horizontal or vertical segments get a probe; any other direction returns
				// null with containerId left at 0.
				Direction d = LineHelper.GetSegmentDirectionUnderPosition(clickPosition, network);
				Point p;
				switch (d)
				{
					// The Horizontal and Vertical cases run the same steps; the probe sits exactly
					// at the click point before the overlap shift.
					case Direction.Horizontal:
						p = new Point(clickPosition.X, clickPosition.Y);
						// On a wire, the container is the owning network, not the clicked line, so
						// the probe stays bound to the whole network.
						containerId = network.NetworkId;
						// Find Mimetype in parent
						NetworkMediaType mediaType = NetworkHelper.FindNetworkMediaType(model, network.NetworkId);
						ProbeFileValues.DisplayFormat fmt = GetProbeDisplayFormat(mediaType, defaultFormat);
						Probe pb = model.CreateProbe(p, fmt, nbDecimals);
						InstanciationContext context = new InstanciationContext(model, testedElementId);
						ShiftProbeToNearestFreeRect(context, pb);
						return pb;
					case Direction.Vertical:
						p = new Point(clickPosition.X, clickPosition.Y);
						containerId = network.NetworkId;
						// Find Mimetype in parent
						mediaType = NetworkHelper.FindNetworkMediaType(model, network.NetworkId);
						fmt = GetProbeDisplayFormat(mediaType, defaultFormat);
						pb = model.CreateProbe(p, fmt, nbDecimals);
						context = new InstanciationContext(model, testedElementId);
						ShiftProbeToNearestFreeRect(context, pb);
						return pb;
					default:
						return null;
				}
			}
			// The id matched neither a connectable element nor a line; containerId stays 0.
			return null;
		}
		/// <summary>
		/// Retrieve display mode for given media type
		/// </summary>
		/// <param name="mediaType">the media type</param>
		/// <param name="format">out: the display format</param>
		/// <returns>whether the value was found</returns>
		public static bool GetProbeDisplayFormat(NetworkMediaType mediaType, out ProbeFileValues.DisplayFormat format)
		{
			// Signed is only the value left in the out parameter on a miss; callers should use the
			// return flag.
			format = ProbeFileValues.DisplayFormat.Signed;
			switch (mediaType)
			{
				case NetworkMediaType.Analog:
					format = ProbeFileValues.DisplayFormat.LongInteger;
					return true;
				case NetworkMediaType.Channel:
					format = ProbeFileValues.DisplayFormat.FloatingPoint;
					return true;
			}
			return false;
		}
		#endregion
		#region private methods
		/// <summary>
		/// Retrieve display mode for given media type
		/// </summary>
		/// <param name="networkMediaType">the network media type</param>
		/// <param name="defaultFormat">the default format</param>
		/// <returns>the probe display format</returns>
		private static ProbeFileValues.DisplayFormat GetProbeDisplayFormat(NetworkMediaType networkMediaType, ProbeFileValues.DisplayFormat defaultFormat)
		{
			ProbeFileValues.DisplayFormat result;
			// Media types without a fixed format (neither Analog nor Channel) fall back to the
			// caller's default.
			if (GetProbeDisplayFormat(networkMediaType, out result) == true)
			{
				return result;
			}
			return defaultFormat;
		}
		private static void ShiftProbeToNearestFreeRect(InstanciationContext context, Probe probe)
		{
			CollisionHandling.FuplaElementLocator locator = new CollisionHandling.FuplaElementLocator(context.Page);
			Rect nearestRect = locator.FindNearestFreeRect(probe.BoundingRect, probe.Layer);
			// Offset from the current top-left corner to the free rectangle; an empty offset means
			// the spot is already free and no move happens.
			Point shift = new Point(nearestRect.X, nearestRect.Y) - (Size)probe.BoundingRect.Location;
			if (!shift.IsEmpty)
			{
				probe.ShiftPosition(shift, false);
			}
		}
		#endregion
	}
}
