using System.Collections.Generic;

using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Router.Model;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
	/// <summary>
	/// Helper to use result of router process in app code.
	/// </summary>
	public class RouteResultHelper
	{
		#region public properties

		/// <summary>
		/// Ids collected by an update, so callers can refresh or undo the changed elements.
		/// </summary>
		public class UpdateInfo
		{
			public List<FuplaId> NewElementIds
			{
				get { return _newElementsIds; }
			}
			public List<FuplaId> DeletedElementIds
			{
				get { return _deletedElementsIds; }
			}
			readonly List<FuplaId> _newElementsIds = new List<FuplaId>();
			readonly List<FuplaId> _deletedElementsIds = new List<FuplaId>();
		}
		/// <summary>
		/// Update model with the result of the routing activity:
		/// <list>
		/// <item>Remove all line and anchor points for each network</item>
		/// <item>Create all new lines and anchor points</item>
		/// </list>
		/// </summary>
		/// <param name="routedNetworks">the routed network information</param>
		/// <param name="model">the model to update</param>
		public static UpdateInfo UpdateModelNetworks(IEnumerable<RoutedNetwork> routedNetworks, IFuplaModel model)
		{
			UpdateInfo updateInfo = new UpdateInfo();
			foreach (RoutedNetwork r in routedNetworks)
			{
				// Routed networks whose id is no longer in the model are skipped silently, with
				// nothing deleted or added.
				Network n = ((IFuplaContainer)model).GetElement<Network>(r.Id);
				if (n != null)
				{
					// Remove lines in current network
					foreach (Line oldl in n.EnumerateElements<Line>())
					{
						// Every old line and anchor is removed before the routed geometry is
						// inserted, so the old and new wiring never sit side by side.
						n.DeleteElement(oldl.Id, null, true);
						updateInfo.DeletedElementIds.Add(oldl.Id);  // add to deleted List
					}
					// Remove anchor points in current network
					foreach (AnchorPoint ap in n.EnumerateElements<AnchorPoint>())
					{
						n.DeleteElement(ap.Id, null, true);
						updateInfo.DeletedElementIds.Add(ap.Id);    // add to deleted List
					}
					// Insert new ones
					updateInfo.NewElementIds.AddRange(addNewElements(r, model));
				}
			}
			return updateInfo;
		}
		/// <summary>
		/// Update model with the result of the routing activity:
		/// <list>
		/// <item>Remove selected networks</item>
		/// <item>Create new networks</item>
		/// </list>
		/// </summary>
		/// <param name="model">the model to update</param>
		/// <param name="eltIdsToRoute">the element id</param>
		/// <param name="routedNetworks">the networks to add to the model</param>
		public static UpdateInfo UpdateModelNetworks(IEnumerable<FuplaId> eltIdsToRoute, IEnumerable<RoutedNetwork> routedNetworks, IFuplaModel model)
		{
			UpdateInfo updateInfo = new UpdateInfo();
			// Whole elements are deleted first; the routed networks are then added back under
			// their ids, so each routed id must be valid after these deletions.
			foreach (FuplaId id in eltIdsToRoute)
			{
				((IFuplaContainer)model).DeleteElement(id, null, true);
				updateInfo.DeletedElementIds.Add(id);   // add to deleted List
			}
			foreach (RoutedNetwork r in routedNetworks)
			{
				updateInfo.NewElementIds.AddRange(addNewElements(r, model));
			}
			return updateInfo;
		}
		/// <summary>
		/// Update model with the result of the routing activity:
		/// <list>
		/// <item>Remove selected networks</item>
		/// <item>Create new networks</item>
		/// </list>
		/// </summary>
		/// <param name="model">the model to update</param>
		/// <param name="eltIdsToRoute">the element id</param>
		/// <param name="modelActionInfos">the list of action info to update</param>
		/// <param name="routedNetworks">the networks to add to the model</param>
		public static void UpdateModelNetworks(IFuplaModel model, IEnumerable<FuplaId> eltIdsToRoute, IEnumerable<RoutedNetwork> routedNetworks, ICollection<ModelActionInfo> modelActionInfos)
		{
			foreach (FuplaId id in eltIdsToRoute)
			{
				((IFuplaContainer)model).DeleteElement(id, null, true);
				// Ids are cast to int for the action record; each deletion comes before the
				// additions, so a replay keeps the same order.
				modelActionInfos.Add(new ModelActionInfo((int)(id), ModelActionType.Delete));   // add to action info
			}
			foreach (RoutedNetwork r in routedNetworks)
			{
				UpdateModelNetwork(model, r, modelActionInfos);
			}
		}
		/// <summary>
		/// Update model with the result of the routing activity:
		/// <list>
		/// <item>Remove all line and anchor points for each network</item>
		/// <item>Create all new lines and anchor points</item>
		/// </list>
		/// </summary>
		/// <param name="model">the model to update</param>
		/// <param name="modelActionInfos">the list of action info to update</param>
		/// <param name="routedNetwork">the routed network information</param>
		public static void UpdateModelNetwork(IFuplaModel model, RoutedNetwork routedNetwork, ICollection<ModelActionInfo> modelActionInfos)
		{
			foreach (FuplaId id in addNewElements(routedNetwork, model))
			{
				modelActionInfos.Add(new ModelActionInfo((int)(id), ModelActionType.Add));  // add to action info
			}
		}
		#endregion
		#region private methods
		/// <summary>
		/// Lines are added before anchors, and the returned ids follow that order.
		/// </summary>
		private static IEnumerable<FuplaId> addNewElements(RoutedNetwork routedNetwork, IFuplaModel model)
		{
			List<FuplaId> addedIds = new List<FuplaId>();
			foreach (Line segment in routedNetwork.Lines)
			{
				((IFuplaContainer)model).AddElement(routedNetwork.Id, segment, false);
				addedIds.Add(segment.Id);
			}
			foreach (AnchorPoint anchor in routedNetwork.AnchorPoints)
			{
				((IFuplaContainer)model).AddElement(routedNetwork.Id, anchor, false);
				addedIds.Add(anchor.Id);
			}
			return addedIds;
		}
		#endregion
	}
}
