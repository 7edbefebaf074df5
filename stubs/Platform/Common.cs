// Stand-in for the host platform (Brimerel.MIP.Platform.Common): the log sink, plate points and the
// measure-point mask encoding that the driver uses. Not the real platform.
using System;
using System.Collections.Generic;
using System.Text;

namespace Brimerel.MIP.Platform.Common
{
    public interface ILog
    {
        void Write(string line);
    }

    /// <summary>
    /// A well position on a plate: X is the column and Y the row, both from 0.
    /// </summary>
    public class Point2D
    {
        public Point2D(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; private set; }

        public int Y { get; private set; }
    }

    /// <summary>
    /// Encodes selected measure points as hex masks: a measure point is (well * points per well +
    /// point in well) in each direction, and each line of points becomes one token of 16-bit words
    /// written as four hex digits, the first point in the highest bit.
    /// </summary>
    public static class BoolArrayToHexMaskConverter
    {
        public static string PointSequenceToHexMasks(bool[,] wellPointGrid, uint maxLength, IEnumerable<Point2D> wellLocations,
                                                     uint columns, uint rows, out bool isTruncated, bool rowWise, bool upperCase)
        {
            int xPoints = wellPointGrid.GetLength(0), yPoints = wellPointGrid.GetLength(1);
            var points = new bool[columns * xPoints, rows * yPoints];
            foreach (Point2D well in wellLocations)
                for (int px = 0; px < xPoints; px++)
                    for (int py = 0; py < yPoints; py++)
                        if (wellPointGrid[px, py])
                            points[well.X * xPoints + px, well.Y * yPoints + py] = true;

            int lines = rowWise ? points.GetLength(1) : points.GetLength(0);
            int length = rowWise ? points.GetLength(0) : points.GetLength(1);
            var result = new StringBuilder();
            isTruncated = false;
            for (int line = 0; line < lines; line++)
            {
                var token = new StringBuilder();
                for (int word = 0; word < (length + 15) / 16; word++)
                {
                    int value = 0;
                    for (int bit = 0; bit < 16; bit++)
                    {
                        int i = word * 16 + bit;
                        if (i < length && (rowWise ? points[i, line] : points[line, i]))
                            value |= 0x8000 >> bit;
                    }
                    token.Append(value.ToString(upperCase ? "X4" : "x4"));
                }
                if (result.Length + token.Length + (line > 0 ? 1 : 0) > maxLength)
                {
                    isTruncated = true;
                    break;
                }
                if (line > 0)
                    result.Append(' ');
                result.Append(token);
            }
            return result.ToString();
        }

        public static void ConvertMeasurePointToCellAndPoint(uint measurePointX, uint measurePointY, uint wellXPoints, uint wellYPoints,
                                                             out uint wellX, out uint wellY, out uint wellPointX, out uint wellPointY)
        {
            wellX = measurePointX / wellXPoints;
            wellY = measurePointY / wellYPoints;
            wellPointX = measurePointX % wellXPoints;
            wellPointY = measurePointY % wellYPoints;
        }
    }
}
