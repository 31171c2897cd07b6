/*
 * Orders the function boxes of one page so that each box comes after the boxes that feed its
 * inputs. GetFBoxBuildOrder wraps each box in an FBoxNode and counts its inputs as unavailable,
 * except those driven by a Connector output. It then calls AssignPriorities repeatedly, and
 * SetFBoxPriority numbers one ready box and releases the inputs its outputs reach. The
 * satisfiedConnectionPoints set is shared by all these calls.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.Core.IdAllocators;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;
using ZALRIVO.PG5.Fupla.Services.FBoxDefinition;
using ZALRIVO.PG5.Fupla.Services.FBoxDefinition.Operands;

namespace ZALRIVO.PG5.Fupla.Model.Helpers
{
	public class CompilerHelper
	{

        #region Méthodes statiques privées

        /// <summary>
        /// Picks only the first box in list order that has no unavailable inputs and no priority.
        /// When no box is ready it returns priority unchanged, and the caller treats that as a
        /// stall.
        /// </summary>
        static int AssignPriorities(int priority, List<FBoxNode> fboxes, HashSet<ItemId> satisfiedConnectionPoints, FuplaPage page)
        {
            foreach (var fbox in fboxes)
            {
                if (fbox.UnavailableInputs == 0 && fbox.Priority == 0)
                    return SetFBoxPriority(fbox, priority, satisfiedConnectionPoints, page, fboxes);
            }

            return priority;
        }

        static int SetFBoxPriority(FBoxNode fbox, int priority, HashSet<ItemId> satisfiedConnectionPoints, FuplaPage page, List<FBoxNode> fboxes)
        {
            fbox.UnavailableInputs = 0;
            fbox.Priority = priority++;

            var outputs = fbox.FBox.ConnectionPoints.EnumerateAllElements().Where(point => point.IsOutput).ToList();

            outputs.ForEach(connectionPoint =>
            {
                satisfiedConnectionPoints.Add(connectionPoint.ItemId);

                var network = page.GetElement<Network>(connectionPoint.NetworkId);
                if (network != null)
                {
                    var sat = true;
                    // For Kopla boxes, the network's inputs are released only once every output on
                    // that network is satisfied, so a network with several drivers waits for all
                    // of them.
                    if (fbox.FBox.IsKopla)
                    {
                        sat = network.EnumerateConnectionPoints().Where(point => point.IsOutput).All(point => satisfiedConnectionPoints.Contains(point.ItemId));
                    }
                    if (sat)
                    {
                        var points = network.EnumerateConnectionPoints().Where(point => point.IsInput).ToList();

                        points.ForEach(point =>
                        {
                            // The set check stops an input from being counted twice when several
                            // outputs share one network.
                            if (!satisfiedConnectionPoints.Contains(point.ItemId))
                            {
                                satisfiedConnectionPoints.Add(point.ItemId);

                                // Every node owning the point loses one unavailable input. For
                                // example, a box whose only input is wired here drops from 1 to 0
                                // and becomes ready for the next pass.
                                fboxes.Where(node => node.FBox.ConnectionPoints.Contains(point)).ToList().ForEach(node => node.UnavailableInputs--);
                            }
                        });
                    }
                }
            });

            return priority;
        }

        #endregion

        #region Méthodes statiques publiques

        public static IEnumerable<FBox> GetFBoxBuildOrder(IFuplaModel model, FuplaId pageId)
        {
            var satisfiedConnectionPoints = new HashSet<ItemId>();
            var page = model.GetElement<FuplaPage>(pageId);
            if (page == null)
            {
                return new List<FBox>();
            }
            // Sorting by Y and then X lets the position decide between boxes that are ready at the
            // same time.
            var fboxes = page.EnumerateElements<FBox>().OrderBy(box => box.Position.Y).ThenBy(box => box.Position.X).ToList();
            var nodes = fboxes.Select(fbox => new FBoxNode(fbox)).ToList();
            int firstPriority = 1, lastPriority = fboxes.Count;

            foreach (var fboxNode in nodes)
            {
                foreach (var point in fboxNode.FBox.ConnectionPoints)
                {
                    if (point.IsInput)
                    {
                        var net = page.GetElement<Network>(point.NetworkId);
                        if (net != null)
                        {
                            // Any stops at the first output owned by a Connector, records that
                            // output as satisfied and counts this input as available.
                            var sat = net.EnumerateConnectionPoints().Any(p =>
                                { var res = p.IsOutput && p.Owner is Connector; if (res) satisfiedConnectionPoints.Add(p.ItemId); return res; });
                            if (sat)
                            {
                                fboxNode.UnavailableInputs--;
                            }
                        }
                        else
                        {
                            // An input whose network cannot be found makes the whole order empty.
                            return new List<FBox>();
                        }
                    }
                }
            }

            while (firstPriority <= lastPriority)
            {
                var prio = AssignPriorities(firstPriority, nodes, satisfiedConnectionPoints, page);

                // No box was ready in this pass. Any box still at priority 0, such as two boxes
                // feeding each other, makes the result empty.
                if (firstPriority == prio)
                {
                    foreach (var node in nodes)
                    {
                        if (node.Priority == 0)
                        {
                            return new List<FBox>();
                        }
                    }
                }
                firstPriority = prio;
            }

            // Example: box A sits above box B, A's input comes from a connector, and B's input is
            // wired to A's output. The first pass gives A priority 1 and frees B, and the second
            // pass gives B priority 2.
            return nodes.OrderBy(node => node.Priority).Select(node => node.FBox);
        }

		#endregion

        /// <summary>
        /// Holds the ordering state of one box. Priority 0 means the box is not yet placed, so
        /// numbers run from 1 up to the box count, and UnavailableInputs starts at the box's number
        /// of input points.
        /// </summary>
        [DebuggerDisplay("FBox {(int)FBox.Id}: Priority({Priority}), UnavialableInputs({UnavialableInputs}), Position({FBox.Position.X}, {FBox.Position.Y}), Size({FBox.Width}, {FBox.Height})")]
        class FBoxNode
        {
            public FBox FBox { get; set; }

            public int Priority { get; set; }

            public int UnavailableInputs { get; set; }

            public FBoxNode(FBox fBox)
            {
                this.FBox = fBox;
                Priority = 0;
                UnavailableInputs = fBox.ConnectionPoints.EnumerateElements().Count(point => point.IsInput);
            }
        }

    }
}
