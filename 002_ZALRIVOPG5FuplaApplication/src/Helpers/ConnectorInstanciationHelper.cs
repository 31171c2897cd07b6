/*
 * Computes connector rectangles anchored at a point and proposes free spots for new connectors
 * stacked above or below a start point. GenerateNewConnectorsPosition steps one connector height
 * at a time, builds each candidate's rectangle via GetConnectorRect and keeps positions that
 * collide with nothing on Layer0 of the page.
 */
using System.Collections.Generic;
using ZALRIVO.PG5.Fupla.Application.CollisionHandling;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Model.CoreGraphic;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Application.Helpers
{
    public class ConnectorInstanciationHelper
    {
        public static Rect GetConnectorRect(Point position, int width, bool isOutput)
        {
            return GetConnectorRect(position, width, 0, isOutput);
        }

        public static Rect GetConnectorRect(Point position, int width, int height, bool isOutput)
        {
            // Halving centres the rectangle vertically on position.Y, e.g. height 10 puts the top
            // at Y - 5.
            int heightDiv2 = height >> 1;
            
            // Output connectors extend leftward so their right edge sits at position.X, while
            // input connectors extend rightward from it.
            if (isOutput)
                return new Rect(position.X - width, position.Y - heightDiv2, width, height);
            else
                return new Rect(position.X, position.Y - heightDiv2, width, height);
        }

        public static ICollection<Point> GenerateNewConnectorsPosition(
            IFuplaModel model,
            FuplaId pageId,
            Point from, 
            int duplicationHeight, 
            Size connectorSize,
            bool outputConn, 
            bool downward)
        {
            List<Point> res = new List<Point>();
            var ctx = new InstanciationContext(model, pageId);
            var locator = new FuplaElementLocator(ctx.Page);
            int incHeight = downward ? connectorSize.Height : -connectorSize.Height;

            // Integer division counts whole slots, e.g. 50 / 10 gives 5 candidates; a zero
            // connector height throws.
            int ct = duplicationHeight / connectorSize.Height;
            // The first candidate is one step past from, so from itself is never tested.
            int currTop = from.Y + incHeight;
            while (ct-- != 0)
            {
                Point pos = new Point(from.X, currTop);
                var rect = GetConnectorRect(pos, connectorSize.Width, 0, outputConn);
                if (!locator.HasCollision(rect, CollisionLayer.Layer0))
                    res.Add(pos);

                currTop += incHeight;
            }
            return res;
        }
    }
}
