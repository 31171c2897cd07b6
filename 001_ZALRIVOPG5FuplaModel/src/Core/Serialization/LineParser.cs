/*
 * Reads a compact text form of straight lines and hands each segment to a callback as two points.
 * The text starts with a fixed coordinate followed by pairs of start and end values, separated by
 * spaces or ')'.
 */
namespace ZALRIVO.PG5.Fupla.Model.Core.Serialization
{
    using System;
    using ZALRIVO.PG5.Fupla.Services.BasicTypes;

    internal class LineParser
    {
        public static bool ParseHLines(string definition, Action<Point, Point> defineSegment)
        {
            return parseLines(
                definition, 
                false, 
                (y, x1, x2) => defineSegment(new Point(x1, y), new Point(x2, y)));
        }

        public static bool ParseVLines(string definition, Action<Point, Point> defineSegment)
        {
            return parseLines(
                definition,
                true,
                (x, y1, y2) => defineSegment(new Point(x, y1), new Point(x, y2)));
        }

        private static bool parseLines(string definition, bool ignoreNullLengthLines, Action<int, int, int> defineSegment)
        {
            if (string.IsNullOrEmpty(definition))
            {
                return false;
            }

            // For example "10 0 5)8 12" splits into five tokens: fixed coordinate 10 and pairs 0-5
            // and 8-12; an even count or a lone coordinate is rejected.
            var lineValues = definition.Split(new[] { ' ', ')' });
            if (lineValues.Length % 2 == 0 || lineValues.Length <= 1)
            {
                return false;
            }

            int step;
            if (!int.TryParse(lineValues[0], out step))
            {
                return false;
            }

            // Segments already passed to the callback stay defined if a later pair fails to parse.
            for (var i = 1; i < lineValues.Length; i += 2)
            {
                int value1;
                int value2;
                if (!int.TryParse(lineValues[i], out value1) || !int.TryParse(lineValues[i + 1], out value2))
                {
                    return false;
                }

                // Only the vertical parser drops zero-length segments; horizontal ones with equal
                // ends are still reported.
                if (!ignoreNullLengthLines || value1 != value2)
                {
                    defineSegment(step, value1, value2);
                }
            }

            return true;
        }
    }
}
