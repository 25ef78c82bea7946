using System;
using System.Collections.Generic;
using System.Drawing;

namespace SensorShared.Analyzer
{
    /// <summary>
    /// Finds lines, squares, patches and circles on the frame of a BitmapAnalyzer. Areas are given
    /// in pixels, with inclusive ends, and clipped to the frame.
    /// </summary>
    public class SimpleShapeAnalyzer
    {
        /// <summary>
        /// How much brighter (grey value 0-255) a pixel must be than its neighbour to count as a
        /// brightness increase.
        /// </summary>
        private const int BrightnessStep = 20;

        public SimpleShapeAnalyzer(BitmapAnalyzer analyzer)
        {
            Analyzer = analyzer;
        }

        public BitmapAnalyzer Analyzer { get; }

        /// <summary>
        /// A column is a line when its passing pixels, in runs of at least minSegment joined across
        /// gaps of at most maxGap, add up to minLength; neighbouring columns are one line at their
        /// middle. More than maxLines lines give an empty list.
        /// </summary>
        public List<AnalyzedLineInfo> FindVerticalLinesWithMinLength(int x1, int x2, int y1, int y2, int minLength,
            int minSegment, int maxGap, ColorTester tester, int maxLines)
        {
            return FindLinesWithMinLength(x1, x2, y1, y2, minLength, minSegment, maxGap, tester, maxLines, true);
        }

        /// <summary>
        /// The same as FindVerticalLinesWithMinLength for rows, sorted by Y.
        /// </summary>
        public List<AnalyzedLineInfo> FindHorizontalLinesWithMinLength(int y1, int y2, int x1, int x2, int minLength,
            int minSegment, int maxGap, ColorTester tester, int maxLines)
        {
            return FindLinesWithMinLength(y1, y2, x1, x2, minLength, minSegment, maxGap, tester, maxLines, false);
        }

        private List<AnalyzedLineInfo> FindLinesWithMinLength(int from, int to, int alongFrom, int alongTo,
            int minLength, int minSegment, int maxGap, ColorTester tester, int maxLines, bool vertical)
        {
            var lines = new List<AnalyzedLineInfo>();
            var firstOfLine = -1;
            var along = (alongFrom + alongTo) / 2f;
            var last = Math.Min(to, (vertical ? Analyzer.Width : Analyzer.Height) - 1);
            for (var i = Math.Max(from, 0); i <= last + 1; ++i)
            {
                var isLine = i <= last && IsLineWithMinLength(i, alongFrom, alongTo, minLength, minSegment, maxGap,
                                 tester, vertical);
                if (isLine && firstOfLine < 0)
                {
                    firstOfLine = i;
                }
                else if (!isLine && firstOfLine >= 0)
                {
                    var middle = (firstOfLine + i - 1) / 2f;
                    lines.Add(vertical
                        ? new AnalyzedLineInfo {X = middle, Y = along}
                        : new AnalyzedLineInfo {X = along, Y = middle});
                    firstOfLine = -1;
                }
            }
            return lines.Count > maxLines ? new List<AnalyzedLineInfo>() : lines;
        }

        private bool IsLineWithMinLength(int i, int alongFrom, int alongTo, int minLength, int minSegment,
            int maxGap, ColorTester tester, bool vertical)
        {
            var end = Math.Min(alongTo, (vertical ? Analyzer.Height : Analyzer.Width) - 1);
            var sum = 0;
            var lastRunEnd = int.MinValue / 2;
            var runStart = -1;
            for (var j = Math.Max(alongFrom, 0); j <= end + 1; ++j)
            {
                var passes = j <= end && tester.Test(vertical ? Analyzer.GetFullColor(i, j) : Analyzer.GetFullColor(j, i));
                if (passes && runStart < 0)
                {
                    runStart = j;
                }
                else if (!passes && runStart >= 0)
                {
                    var runLength = j - runStart;
                    if (runLength >= minSegment)
                    {
                        sum = runStart - lastRunEnd > maxGap ? runLength : sum + runLength;
                        lastRunEnd = j;
                        if (sum >= minLength)
                        {
                            return true;
                        }
                    }
                    runStart = -1;
                }
            }
            return false;
        }

        private int Grey(int x, int y)
        {
            return Analyzer.GetCombinedColor(x, y) / 3;
        }

        private bool IsBrighterThanLeft(int x, int y)
        {
            return Grey(x, y) - Grey(x - 1, y) >= BrightnessStep;
        }

        private bool IsBrighterThanAbove(int x, int y)
        {
            return Grey(x, y) - Grey(x, y - 1) >= BrightnessStep;
        }

        /// <summary>
        /// Columns that are brighter than the column to their left on at least part of the rows.
        /// </summary>
        public List<AnalyzedLineInfo> FindVerticalLinesOfBrightnessIncrease(int x1, int y1, int x2, int y2, float part)
        {
            var lines = new List<AnalyzedLineInfo>();
            y1 = Math.Max(y1, 0);
            y2 = Math.Min(y2, Analyzer.Height - 1);
            for (var x = Math.Max(x1, 1); x <= Math.Min(x2, Analyzer.Width - 1); ++x)
            {
                var count = Count(y1, y2, y => IsBrighterThanLeft(x, y));
                if (count > 0 && count >= part * (y2 - y1 + 1))
                {
                    lines.Add(new AnalyzedLineInfo {X = x, Y = (y1 + y2) / 2f});
                }
            }
            return lines;
        }

        /// <summary>
        /// Rows that are brighter than the row above on at least part of the columns; with
        /// alsoDarker a row that is darker by as much counts too.
        /// </summary>
        public List<AnalyzedLineInfo> FindHorizontalLinesOfBrightnessIncrease(int x1, int y1, int x2, int y2, float part,
            bool alsoDarker)
        {
            var lines = new List<AnalyzedLineInfo>();
            x1 = Math.Max(x1, 0);
            x2 = Math.Min(x2, Analyzer.Width - 1);
            for (var y = Math.Max(y1, 1); y <= Math.Min(y2, Analyzer.Height - 1); ++y)
            {
                var count = Count(x1, x2,
                    x => IsBrighterThanAbove(x, y) || alsoDarker && Grey(x, y - 1) - Grey(x, y) >= BrightnessStep);
                if (count > 0 && count >= part * (x2 - x1 + 1))
                {
                    lines.Add(new AnalyzedLineInfo {X = (x1 + x2) / 2f, Y = y});
                }
            }
            return lines;
        }

        /// <summary>
        /// Finds the minimap square, whose left and top edges are where the brightness rises into it:
        /// a column whose longest unbroken run of pixels brighter than their left neighbour starts on
        /// a row whose longest run of pixels brighter than the one above starts on that column. Of
        /// these top-left corners the one with the longest shorter run wins (the first one on a tie),
        /// and its side is that shorter run. Rectangle.Empty when no corner's runs both reach a tenth
        /// of the frame height.
        /// </summary>
        public Rectangle FindQuadratOfBrightnessIncrease(int x1, int y1, int x2, int y2)
        {
            x1 = Math.Max(x1, 1);
            y1 = Math.Max(y1, 1);
            x2 = Math.Min(x2, Analyzer.Width - 1);
            y2 = Math.Min(y2, Analyzer.Height - 1);
            var rowRuns = new int[y2 - y1 + 1];
            var rowStarts = new int[y2 - y1 + 1];
            for (var y = y1; y <= y2; ++y)
            {
                rowRuns[y - y1] = LongestRun(x1, x2, x => IsBrighterThanAbove(x, y), out rowStarts[y - y1]);
            }
            var best = Rectangle.Empty;
            for (var x = x1; x <= x2; ++x)
            {
                int top;
                var run = LongestRun(y1, y2, y => IsBrighterThanLeft(x, y), out top);
                var side = rowStarts[top - y1] == x ? Math.Min(run, rowRuns[top - y1]) : 0;
                if (side > best.Width && side >= Analyzer.Height / 10)
                {
                    best = new Rectangle(x, top, side, side);
                }
            }
            return best;
        }

        private static int Count(int from, int to, Func<int, bool> test)
        {
            var count = 0;
            for (var i = from; i <= to; ++i)
            {
                if (test(i))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// The length of the longest unbroken run of passing values and, in start, where the first
        /// such run starts (from when none passes).
        /// </summary>
        private static int LongestRun(int from, int to, Func<int, bool> test, out int start)
        {
            int longest = 0, run = 0;
            start = from;
            for (var i = from; i <= to; ++i)
            {
                run = test(i) ? run + 1 : 0;
                if (run > longest)
                {
                    longest = run;
                    start = i - run + 1;
                }
            }
            return longest;
        }

        /// <summary>
        /// From seeds every skipX/skipY pixels, the connected patches of passing pixels; the largest
        /// whose box lies within the size bounds, else RectangleF.Empty.
        /// </summary>
        public RectangleF FindBestRectangleSurroundingColorTest(int skipX, int skipY, int minW, int minH, int maxW,
            int maxH, int x1, int y1, int x2, int y2, ColorTester tester)
        {
            return FindLargestPatch(x1, y1, x2, y2, tester, skipX, skipY, (box, count) =>
                box.Width >= minW && box.Width <= maxW && box.Height >= minH && box.Height <= maxH);
        }

        /// <summary>
        /// A filled, nearly square disc of passing pixels whose box is between the sizes; its box,
        /// else Rectangle.Empty.
        /// </summary>
        public Rectangle FindCircleWithKnownSize(int x1, int y1, int x2, int y2, ColorTester tester, int minSize,
            int maxSize)
        {
            return FindLargestPatch(x1, y1, x2, y2, tester, 1, 1, (box, count) =>
                box.Width >= minSize && box.Width <= maxSize && box.Height >= minSize && box.Height <= maxSize &&
                IsNearlySquare(box) && count >= 0.6f * box.Width * box.Height);
        }

        /// <summary>
        /// A nearly square ring of passing pixels with half its width between the radii; its box,
        /// else Rectangle.Empty.
        /// </summary>
        public Rectangle FindCircleWithUnknownSize(int x1, int y1, int x2, int y2, ColorTester tester, int minRadius,
            int maxRadius)
        {
            return FindLargestPatch(x1, y1, x2, y2, tester, 1, 1, (box, count) =>
                box.Width / 2f >= minRadius && box.Width / 2f <= maxRadius && IsNearlySquare(box));
        }

        /// <summary>
        /// The box of the patch with the most pixels among those that fit, else Rectangle.Empty.
        /// </summary>
        private Rectangle FindLargestPatch(int x1, int y1, int x2, int y2, ColorTester tester, int skipX, int skipY,
            Func<Rectangle, int, bool> fits)
        {
            var best = Rectangle.Empty;
            var bestCount = 0;
            foreach (var patch in FindPatches(x1, y1, x2, y2, tester, skipX, skipY))
            {
                if (patch.Value > bestCount && fits(patch.Key, patch.Value))
                {
                    best = patch.Key;
                    bestCount = patch.Value;
                }
            }
            return best;
        }

        private static bool IsNearlySquare(Rectangle box)
        {
            return Math.Abs(box.Width - box.Height) <= Math.Max(2, box.Width / 10);
        }

        /// <summary>
        /// The connected (8-neighbour) patches of passing pixels that a seed every skipX/skipY pixels
        /// touches, each as its box and its pixel count.
        /// </summary>
        private List<KeyValuePair<Rectangle, int>> FindPatches(int x1, int y1, int x2, int y2, ColorTester tester,
            int skipX, int skipY)
        {
            x1 = Math.Max(x1, 0);
            y1 = Math.Max(y1, 0);
            x2 = Math.Min(x2, Analyzer.Width - 1);
            y2 = Math.Min(y2, Analyzer.Height - 1);
            var patches = new List<KeyValuePair<Rectangle, int>>();
            if (x2 < x1 || y2 < y1)
            {
                return patches;
            }
            var w = x2 - x1 + 1;
            var visited = new bool[w, y2 - y1 + 1];
            var stack = new Stack<Point>();
            for (var sy = y1; sy <= y2; sy += Math.Max(skipY, 1))
            {
                for (var sx = x1; sx <= x2; sx += Math.Max(skipX, 1))
                {
                    if (visited[sx - x1, sy - y1] || !tester.Test(Analyzer.GetFullColor(sx, sy)))
                    {
                        continue;
                    }
                    int minX = sx, maxX = sx, minY = sy, maxY = sy, count = 0;
                    visited[sx - x1, sy - y1] = true;
                    stack.Push(new Point(sx, sy));
                    while (stack.Count > 0)
                    {
                        var p = stack.Pop();
                        count++;
                        minX = Math.Min(minX, p.X);
                        maxX = Math.Max(maxX, p.X);
                        minY = Math.Min(minY, p.Y);
                        maxY = Math.Max(maxY, p.Y);
                        for (var nx = Math.Max(p.X - 1, x1); nx <= Math.Min(p.X + 1, x2); ++nx)
                        {
                            for (var ny = Math.Max(p.Y - 1, y1); ny <= Math.Min(p.Y + 1, y2); ++ny)
                            {
                                if (!visited[nx - x1, ny - y1] && tester.Test(Analyzer.GetFullColor(nx, ny)))
                                {
                                    visited[nx - x1, ny - y1] = true;
                                    stack.Push(new Point(nx, ny));
                                }
                            }
                        }
                    }
                    patches.Add(new KeyValuePair<Rectangle, int>(
                        new Rectangle(minX, minY, maxX - minX + 1, maxY - minY + 1), count));
                }
            }
            return patches;
        }
    }
}
