/*
 * Works on a zoomed map region whose grid cells are a quarter of the region's size. FindLines
 * finds the offset of one vertical and one horizontal grid line.
 * CalculatePlayerPositionByMapColors takes such offsets and asks PUBGMapImageLocationFinder which
 * map tile they match. It then returns the region's center as a position in map units.
 * AnylyzeParsedTexts separately scores recognized grid labels, letters A–H for X and I–P for Y,
 * and has each MapTextEntry keep its best-scoring reading.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using PUBGSensor.MapLocation;
using SensorShared;
using SensorShared.Analyzer;

namespace PUBGSensor
{
    public class MapLocationFinder
    {
        private const float BorderFactor = 0.02f;

        /// <summary>
        /// Returns the X of a vertical grid line and the Y of a horizontal one, in screen pixels.
        /// Returns PointF.Empty if either axis finds no grid.
        /// </summary>
        public PointF FindLines(SimpleShapeAnalyzer analyzer, Rectangle mapPosition)
        {
            var vertLine = FindVerticalLinesNew(analyzer, mapPosition);
            var horLine = FindHorizontalLinesNew(analyzer, mapPosition);
            if (vertLine < 0 || horLine < 0)
            {
                return PointF.Empty;
            }
            return new PointF(vertLine, horLine);
        }

        /// <summary>
        /// sx and sy are grid line pixel offsets, each moved back one cell if it lies past the
        /// region's left or top edge. For region (0, 0, 400, 400), the cell is 100. sx 50 becomes
        /// -50, xTestAround is (400 + 50 - 10)/100 + 1 = 5, and the center 200 is 2.5 cells past
        /// sx. So the result is (foundTile.X + 2.5) * mapSizePerField. Both axes use the
        /// width-based cell size.
        /// </summary>
        public PointF CalculatePlayerPositionByMapColors(int sx, int sy, BitmapAnalyzer analyzer, Rectangle mapPosition,
            PUBGMap pubgMap, PUBGMap pubgMapRed)
        {
            var widthBetweenLines = GetWidthBetweenLinesByMapPos(mapPosition);
            if (sx > mapPosition.Left)
            {
                sx -= widthBetweenLines;
            }
            if (sy > mapPosition.Top)
            {
                sy -= widthBetweenLines;
            }
            var xTestAround = (mapPosition.Right - sx - 10)/widthBetweenLines + 1;
            var yTestAround = (mapPosition.Bottom - sy - 10)/widthBetweenLines + 1;
            var foundTile = PUBGMapImageLocationFinder.Find(analyzer, pubgMap, pubgMapRed, sx, sy, widthBetweenLines,
                widthBetweenLines,
                xTestAround, yTestAround, mapPosition);
            var centerX = mapPosition.Left + mapPosition.Width*0.5f;
            var centerY = mapPosition.Top + mapPosition.Height*0.5f;
            if (foundTile != Point.Empty)
            {
                var xa = (centerX - sx)/widthBetweenLines;
                var ya = (centerY - sy)/widthBetweenLines;
                var x = foundTile.X + xa;
                var y = foundTile.Y + ya;
                return new PointF(x*PUBGMap.mapSizePerField, y*PUBGMap.mapSizePerField);
            }
            return PointF.Empty;
        }

        /// <summary>
        /// -1 maps to White, or Fuchsia under shape debugging. Without shape debugging every other
        /// value is Black. With it, shapes 1 to 5 get distinct colors and the rest Black.
        /// </summary>
        private static Color GetShapeColor(int shape)
        {
            if (shape == -1)
            {
                if (DebugSettings.ShapeDebug)
                {
                    return Color.Fuchsia;
                }
                return Color.White;
            }
            if (DebugSettings.ShapeDebug)
            {
                switch (shape)
                {
                    case 1:
                        return Color.Red;
                    case 2:
                        return Color.Green;
                    case 3:
                        return Color.Blue;
                    case 4:
                        return Color.Aqua;
                    case 5:
                        return Color.Brown;
                    default:
                        return Color.Black;
                }
            }
            return Color.Black;
        }

        /// <summary>
        /// A quarter of the region height, e.g. 100 pixels for a 400-high region.
        /// </summary>
        public int GetHeightBetweenLinesByMapPos(Rectangle mapPosition)
        {
            return (int) (mapPosition.Height*0.25f);
        }

        /// <summary>
        /// A quarter of the region width; both line finders and the tile lookup use it as the cell
        /// size.
        /// </summary>
        public int GetWidthBetweenLinesByMapPos(Rectangle mapPosition)
        {
            return (int) (mapPosition.Width*0.25f);
        }

        /// <summary>
        /// Scores each horizontal line by how many other lines lie near a multiple of the cell
        /// height. The score adds CountFittingLinesNew's count to the number of lines more than 10%
        /// of a cell away whose SensorMath.ModWithNegative offset is under 3% of a cell. The best
        /// line needs a score of at least 2, else -1. It is then stepped back a cell at a time
        /// toward the top. For top 0, cell 100 and best Y 350, it returns 50.
        /// </summary>
        private int FindHorizontalLinesNew(SimpleShapeAnalyzer analyzer, Rectangle mapPosition)
        {
            var borderIgnoreBorder = 2;
            var heightBetweenLines = GetHeightBetweenLinesByMapPos(mapPosition);
            // Searches 10 pixels inside each edge of the region.
            var horizontalLines = analyzer.FindHorizontalLinesOfBrightnessIncrease(mapPosition.X + 10, mapPosition.Y + 10,
                mapPosition.Right - 10, mapPosition.Bottom - 10,
                0.5f, false);
            var highestCount = 0;
            var highestCountY = -1;
            foreach (var testLine in horizontalLines)
            {
                var curCount = CountFittingLinesNew(testLine, heightBetweenLines, horizontalLines, true);
                foreach (var possibleVLine in horizontalLines)
                {
                    if (Math.Abs(possibleVLine.Y - testLine.Y) > heightBetweenLines*0.1f)
                    {
                        var ny = SensorMath.ModWithNegative(possibleVLine.Y - testLine.Y, heightBetweenLines);
                        if (ny < heightBetweenLines*0.03f)
                        {
                            curCount++;
                        }
                    }
                }

                if (curCount > highestCount)
                {
                    highestCount = curCount;
                    highestCountY = (int) testLine.Y;
                }
            }
            if (highestCountY == -1 || highestCount < 2)
            {
                return -1;
            }
            var mostLeft = highestCountY;
            while (mostLeft > mapPosition.Y + borderIgnoreBorder + heightBetweenLines)
            {
                mostLeft -= heightBetweenLines;
            }
            return mostLeft;
        }


        /// <summary>
        /// Counts lines lying at a whole number of cells from vLine, at most one per bucket. A
        /// bucket is the truncated coordinate divided by the cell size, and vLine's own bucket is
        /// excluded. A line fits when its distance modulo the cell size is under 5% of a cell. With
        /// cell 100, a distance of 302 (remainder 2) fits.
        /// </summary>
        private static int CountFittingLinesNew(AnalyzedLineInfo vLine, int heightBetween,
            List<AnalyzedLineInfo> possibleVLines, bool yOrX)
        {
            var count = 0;
            var fittingIndexes = new HashSet<int>();
            fittingIndexes.Add((int) (yOrX ? vLine.Y : vLine.X)/heightBetween);
            foreach (var possibleVLine in possibleVLines)
            {
                var index = (int) (yOrX ? possibleVLine.Y : possibleVLine.X)/heightBetween; // yOrX true == y; false == x
                if (fittingIndexes.Contains(index))
                {
                    continue;
                }
                if (Math.Abs((int) (yOrX ? possibleVLine.Y : possibleVLine.X) - (int) (yOrX ? vLine.Y : vLine.X)) %
                    heightBetween <
                    heightBetween*0.05f)
                {
                    fittingIndexes.Add(index);
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Same scoring as FindHorizontalLinesNew on X. The best line is stepped left until it lies
        /// no more than one cell plus 2 pixels right of the region's left edge.
        /// </summary>
        private int FindVerticalLinesNew(SimpleShapeAnalyzer analyzer, Rectangle mapPosition)
        {
            var borderIgnoreBorder = 2;
            var widthBetweenLines = GetWidthBetweenLinesByMapPos(mapPosition);
            var verticalLines =
                analyzer.FindVerticalLinesOfBrightnessIncrease(mapPosition.X + 10, mapPosition.Y + 10,
                    mapPosition.Right - 10, mapPosition.Bottom - 10, 0.5f);
            var highestCount = 0;
            var highestCountX = -1;
            foreach (var testLine in verticalLines)
            {
                var curCount = CountFittingLinesNew(testLine, widthBetweenLines, verticalLines, false);
                foreach (var possibleVLine in verticalLines)
                {
                    if (Math.Abs(possibleVLine.X - testLine.X) > widthBetweenLines*0.1f)
                    {
                        var nx = SensorMath.ModWithNegative(possibleVLine.X - testLine.X, widthBetweenLines);
                        if (nx < widthBetweenLines*0.03f)
                        {
                            curCount++;
                        }
                    }
                }

                if (curCount > highestCount)
                {
                    highestCount = curCount;
                    highestCountX = (int) testLine.X;
                }
            }
            if (highestCountX == -1 || highestCount < 2)
            {
                return -1;
            }
            var mostLeft = highestCountX;
            while (mostLeft > mapPosition.X + borderIgnoreBorder + widthBetweenLines)
            {
                mostLeft -= widthBetweenLines;
            }
            return mostLeft;
        }

        /// <summary>
        /// True for a low-greyness pixel (difference under 60) whose combined value lies strictly
        /// between 330 and 660. It must also be more than 90 above at least one of its four
        /// neighbors, or above 540. The thresholds are per-channel values multiplied by three.
        /// </summary>
        private static bool AddPossibleTextPositions(BitmapAnalyzer analyzer, int x, int y, float avgBrightness)
        {
            var colorUp = analyzer.GetCombinedColor(x, y - 1);
            var colorCur = analyzer.GetCombinedColor(x, y);
            var grey = analyzer.GetGreyNessDifference(x, y);
            var colorDown = analyzer.GetCombinedColor(x, y + 1);
            var colorLeft = analyzer.GetCombinedColor(x - 1, y);
            var colorRight = analyzer.GetCombinedColor(x + 1, y);
            var brightnesDifference = 30;
            var minBrightness = 110;
            var greyLimit = 60;
            if (grey < greyLimit && colorCur > minBrightness * 3 && colorCur < 220 * 3)
            {
                var e = 0;
                if (colorCur - colorUp > brightnesDifference * 3)
                {
                    e++;
                }
                if (colorCur - colorDown > brightnesDifference * 3)
                {
                    e++;
                }
                if (colorCur - colorLeft > brightnesDifference * 3)
                {
                    e++;
                }
                if (colorCur - colorRight > brightnesDifference * 3)
                {
                    e++;
                }
                if (e > 0 || colorCur > 180 * 3)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// X entries are read as column letters A–H and Y entries as row letters I–P.
        /// </summary>
        public void AnylyzeParsedTexts(MapTextContainer textLocations)
        {
            CalculateHighestConfidence(textLocations.XEntries, false);
            CalculateHighestConfidence(textLocations.YEntries, true);
        }

        /// <summary>
        /// For each ordered pair of distinct entries, activates both readings and scores the whole
        /// list. Whenever the score beats the best so far, every entry snapshots its current
        /// reading through StoreBest. Pairs where either entry's top letter or digit score is 0.6
        /// or below are never scored. A best score of 0 stores nothing.
        /// </summary>
        private void CalculateHighestConfidence(List<MapTextEntry> arr, bool vert)
        {
            float highestXConfidence = 0;

            foreach (var xEntry in arr)
            {
                xEntry.ActivateAllCombinations(() =>
                {
                    foreach (var entry in arr)
                    {
                        if (entry != xEntry)
                        {
                            entry.ActivateAllCombinations(() =>
                            {
                                float confidence = CalcTextLineQuality(arr, vert);
                                if (confidence > highestXConfidence)
                                {
                                    highestXConfidence = confidence;
                                    foreach (var e in arr)
                                    {
                                        e.StoreBest();
                                    }
                                }
                            });
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Uses only the first four entries. Each starts with its own confidence. A pair at list
        /// distance d whose grid positions differ by exactly d adds each other's full confidence.
        /// Otherwise, if both digits are known and differ by d modulo 10, they add a quarter. For
        /// example, B3 then B4 give positions 13 and 14 at distance 1, a full match. Returns the
        /// highest single quality.
        /// </summary>
        private float CalcTextLineQuality(List<MapTextEntry> arr, bool vert)
        {
            for (var i = 0; i < Math.Min(4, arr.Count); i++)
            {
                arr[i].Quality = arr[i].Confidence;
            }
            for (var i = 0; i < Math.Min(4, arr.Count); i++)
            {
                for (var ii = i + 1; ii < Math.Min(4, arr.Count); ii++)
                {
                    var distance = ii - i;
                    var ip = GetTextPos(arr[i], vert);
                    var ipi = GetTextPos(arr[ii], vert);
                    arr[i].Coord = ip;
                    arr[ii].Coord = ipi;
                    if (distance == ipi - ip)
                    {
                        arr[i].Quality += arr[ii].Confidence;
                        arr[ii].Quality += arr[i].Confidence;
                    }
                    else if (arr[i].PosNumber >= 0 && arr[ii].PosNumber >= 0 &&
                             (int) SensorMath.ModWithNegative(arr[ii].PosNumber - arr[i].PosNumber, 10) == distance)
                    {
                        arr[i].Quality += 0.25f*arr[ii].Confidence;
                        arr[ii].Quality += 0.25f*arr[i].Confidence;
                    }
                }
            }
            var highestQuality = 0f;
            for (var i = 0; i < Math.Min(4, arr.Count); i++)
            {
                if (arr[i].Quality > highestQuality)
                {
                    highestQuality = arr[i].Quality;
                }
            }
            return highestQuality;
        }

        /// <summary>
        /// Letter index times ten plus the digit. For example, 'C' with 4 horizontally gives 24,
        /// and 'K' with 5 vertically gives 25. A letter outside the axis range gives -1.
        /// </summary>
        private int GetTextPos(MapTextEntry entry, bool vertical)
        {
            var pc = entry.PosChar;
            if (!vertical && pc >= 'A' && pc <= 'H')
            {
                return (pc - 'A')*10 + entry.PosNumber;
            }
            if (vertical && pc >= 'I' && pc <= 'P')
            {
                return (pc - 'I')*10 + entry.PosNumber;
            }
            return -1;
        }

        /// <summary>
        /// Reads the first two characters. A leading non-digit becomes PosChar, a leading '0'
        /// becomes 'O', and a digit in second place becomes PosNumber. For example, "B7" gives B
        /// and 7, "07" gives O and 7, and "B" gives B and -1.
        /// </summary>
        private static void PrepareTextLine(List<MapTextEntry> arr)
        {
            foreach (var entry in arr)
            {
                entry.PosNumber = -1;
                entry.PosChar = ' ';
                for (var i = 0; i < Math.Min(entry.Text.Length, 2); i++)
                {
                    var c = entry.Text[i];
                    if (char.IsDigit(c))
                    {
                        var num = (int) char.GetNumericValue(c);
                        if (i == 0)
                        {
                            if (c == '0')
                            {
                                entry.PosChar = 'O';
                            }
                        }
                        else if (i == 1 || entry.Text.Length == 1)
                        {
                            entry.PosNumber = num;
                        }
                    }
                    else if (i == 0)
                    {
                        entry.PosChar = c;
                    }
                }
            }
        }
    }
}
