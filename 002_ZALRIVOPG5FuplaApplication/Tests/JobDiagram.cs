using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZALRIVO.PG5.Fupla.Application.Actions;
using ZALRIVO.PG5.Fupla.Libraries;
using ZALRIVO.PG5.Fupla.Libraries.Serialization;
using ZALRIVO.PG5.Fupla.Model.Core;
using ZALRIVO.PG5.Fupla.Services;
using ZALRIVO.PG5.Fupla.Services.BasicTypes;

namespace ZALRIVO.PG5.Fupla.Application.UnitTests
{
    /// <summary>
    /// A diagram of one block and page built in code for the editing-job tests: boxes of types
    /// read from box-section keys, networks, construction points and wires drawn corner by corner.
    /// </summary>
    internal class JobDiagram
    {
        /// <summary>A 4 wide box, input A and output Q at y + 1.</summary>
        public static readonly FBoxType Gate = Type("GATE", "In=A,Binary,0,0", "Out=Q,Binary,0,0", "Width=4");

        public readonly FuplaFile File = new FuplaFile();
        public readonly FuplaPage Page;

        public JobDiagram()
        {
            var block = File.CreateBlock(BlockType.COB, 0, "");
            File.AddElement(block, true);
            Page = File.CreatePage(60, 40);
            File.AddElement(block.Id, Page, true);
        }

        /// <summary>A type of the macro of "key=value" texts of a box section.</summary>
        public static FBoxType Type(string macro, params string[] keys)
        {
            var type = new FBoxType();
            new FBoxTypeFormatter(null).Deserialize(macro, keys.ToDictionary(k => k.Split('=')[0], k => k.Substring(k.IndexOf('=') + 1)), type, null);
            return type;
        }

        /// <summary>A manager of one library holding the types.</summary>
        public static LibraryManager LibraryOf(FBoxStatus status, params FBoxType[] types)
        {
            var library = new FBoxLibrary("LIB", "Library", "1.0", "/libs/library.lib");
            foreach (var type in types)
                library.AddFBoxType(type, status);
            var manager = new LibraryManager();
            manager.AddLibrary(library);
            return manager;
        }

        /// <summary>A fresh action journal.</summary>
        public static List<ModelActionInfo> Log() => new List<ModelActionInfo>();

        /// <summary>Writes fupdfbl.cfg where BlackList reads it; null deletes it.</summary>
        public static void WriteBlackList(string text)
        {
            string path = Path.Combine(System.AppContext.BaseDirectory, "fupdfbl.cfg");
            if (text == null)
                System.IO.File.Delete(path);
            else
                System.IO.File.WriteAllText(path, text);
        }

        /// <summary>A box at (x, y), not yet in the model.</summary>
        public FBox NewBox(FBoxType type, int x, int y)
        {
            var box = File.CreateFBox(type);
            box.SetPosition(new Point(x, y));
            return box;
        }

        public FBox Box(FBoxType type, int x, int y)
        {
            var box = NewBox(type, x, y);
            File.AddElement(Page.Id, box, true);
            return box;
        }

        /// <summary>A box right against the box's left side, in front of its first input.</summary>
        public FBox WallIn(FBox box) => Box(Gate, box.Position.X - 5, box.Position.Y);

        public Network Net()
        {
            var network = new Network();
            File.AddElement(Page.Id, network, true);
            return network;
        }

        public ConnectionPoint Point(Network network, int x, int y)
        {
            var point = new ConstructionPoint(new Point(x, y));
            File.AddElement(network.Id, point, true);
            return point.ConnectionPoint;
        }

        public Line Wire(ConnectionPoint a, ConnectionPoint b, params Point[] corners) => Wire(Net(), a, b, corners);

        public Line Wire(Network network, ConnectionPoint a, ConnectionPoint b, params Point[] corners)
        {
            var line = new Line { ConnectionStart = a, ConnectionEnd = b };
            var points = new[] { a.Position }.Concat(corners).Concat(new[] { b.Position }).ToList();
            for (int i = 1; i < points.Count; i++)
                line.AddSegment(points[i - 1], points[i]);
            File.AddElement(network.Id, line, true);
            return line;
        }

        /// <summary>A wire of its own network between two construction points.</summary>
        public Line Track(int x1, int y1, int x2, int y2)
        {
            var network = Net();
            return Wire(network, Point(network, x1, y1), Point(network, x2, y2));
        }

        public static ConnectionPoint In(FBox box, int i = 0) => box.ConnectionPoints.EnumerateElements<InputConnectionPoint>().ElementAt(i);
        public static ConnectionPoint Out(FBox box, int i = 0) => box.ConnectionPoints.EnumerateElements<OutputConnectionPoint>().ElementAt(i);
        public static List<Line> LinesAt(ConnectionPoint point) => point.ConnectedElements.EnumerateElements<Line>().ToList();

        /// <summary>The line of the page ending at both points, or null.</summary>
        public Line LineBetween(ConnectionPoint a, ConnectionPoint b) =>
            Page.EnumerateElements<Line>().SingleOrDefault(l => l.EnumerateConnectionPoints().Contains(a) && l.EnumerateConnectionPoints().Contains(b));

        /// <summary>True when a line joins a and b along a path from one to the other over no box.</summary>
        public bool IsWired(ConnectionPoint a, ConnectionPoint b)
        {
            var line = LineBetween(a, b);
            var path = line?.EnumeratePath().ToList();
            return path != null && path.First() == line.ConnectionStart.Position && path.Last() == line.ConnectionEnd.Position
                && !Page.EnumerateElements<FBox>().Any(box => Crosses(line, box.BoundingRect));
        }

        /// <summary>True when a node of the line's path, its ends left out, lies in the rectangle.</summary>
        public static bool Crosses(Line line, Rect rect)
        {
            var corners = line.EnumeratePath().ToList();
            for (int i = 1; i < corners.Count; i++)
            {
                for (var p = corners[i - 1]; p != corners[i];)
                {
                    p = new Point(p.X + System.Math.Sign(corners[i].X - p.X), p.Y + System.Math.Sign(corners[i].Y - p.Y));
                    if (p != corners[corners.Count - 1] && rect.ContainsIncludingBorder(p))
                        return true;
                }
            }
            return false;
        }
    }
}
