/*
 * Finds a fullscreen map in a screenshot by looking for its evenly spaced grid lines, then turns
 * pixel positions inside it into map coordinates scaled to PUBGMap.mapSize. FindFullscreenMap
 * searches for vertical lines across the screen and filters them down to the spacing that occurs
 * most often. Only when seven verticals remain does it search for horizontal lines between the
 * outer two. It returns that grid padded by one cell on each side. The resulting rectangle is what
 * FindPlayerPosition, FindActiveMarkers and FindWhiteCircle search for colored shapes. Each
 * converts a hit by its offset from the rectangle's corner divided by the rectangle's size.
 */
using System;
using SensorShared.Analyzer;
using System.Collections.Generic;
using System.Drawing;
using PUBGSensor.MapLocation;
using PUBGSensor.PUBG.Ingame.Analysis.dto;
using SensorCore;
using SensorShared.ScreenStates;

namespace PUBGSensor
{
    class FullMapFinder
    {

        /// <summary>
        /// Static, so it is shared by every instance; together with ReleaseSettings.FullDebugMode
        /// it decides whether FindPlayerPosition outlines its circle hit on the analyzed bitmap.
        /// </summary>
        public  static bool DrawPlayerPositionDebug = true;

        /// <summary>
        /// Returns Rectangle.Empty unless exactly seven vertical and then seven horizontal lines
        /// survive filtering. isMapZoomed is true whenever seven verticals survive, even if the
        /// horizontal step fails. Otherwise it is true when more than one vertical line survived.
        /// </summary>
        public Rectangle FindFullscreenMap(BitmapAnalyzer bitmapAnalyzer, out bool isMapZoomed)
        {
            var shapeAnalyzer = new SimpleShapeAnalyzer(bitmapAnalyzer);

            // analyze Horizontal and Vertical Lines
            const int skipXY = 10;
            // Minimum line length is 1% of the bitmap height, e.g. 10 pixels on a 1080-high
            // screenshot (10.8 truncated).
            var minLength = (int) (bitmapAnalyzer.Height*0.01f);
            var colorTester = new SaturationAndHueColorTesterHSV(20, 130, 0.1f, 0.6f, 0.5f, 1);
            // The search keeps a 10-pixel margin on every edge, and its length arguments scale
            // with the bitmap height: on 1080 pixels they are 756 and 216.
            var verticalLines = shapeAnalyzer.FindVerticalLinesWithMinLength(skipXY, bitmapAnalyzer.Width - skipXY,
                skipXY, bitmapAnalyzer.Height - skipXY, (int) (bitmapAnalyzer.Height*0.7f), minLength,
                (int) (bitmapAnalyzer.Height*0.2f), colorTester, 150);
            verticalLines = FilterVerticalLines(verticalLines);
            // Seven lines bound six equal cells, which is why width/6 below gives one cell width.
            if (verticalLines.Count == 7)
            {
                var firstX = (int) verticalLines[0].X;
                var lastX = (int) verticalLines[verticalLines.Count - 1].X;
                var width = lastX - firstX;

                // Horizontal lines are searched only between the outer verticals, inset by skipXY.
                // Their length arguments scale with that span (width) rather than with the screen
                // height.
                var horizontalLines = shapeAnalyzer.FindHorizontalLinesWithMinLength(skipXY, bitmapAnalyzer.Height - skipXY,
                    firstX + skipXY, lastX - skipXY, (int) (width*0.7f), minLength, (int) (width*0.2f), colorTester,
                    150);
                horizontalLines = FilterHorizontalLines(horizontalLines);
                if (horizontalLines.Count == 7)
                {
                    var firstY = (int) horizontalLines[0].Y;
                    var lastY = (int) horizontalLines[horizontalLines.Count - 1].Y;
                    var height = lastY - firstY;
                    // Pads the grid by one cell per side and clamps to the bitmap. For example,
                    // firstX 300 and lastX 1500 give width 1200 and a cell of 200, so X runs
                    // 100..1700 (clamped to 1919 on a 1920-wide bitmap). The padded map is then
                    // eight cells across, which GetExpected*PlayerSizeInMap relies on.
                    var segmentWidth = width/6f;
                    var segmentHeight = height/6f;
                    var minX = Math.Max(0, (int) (firstX - segmentWidth));
                    var minY = Math.Max(0, (int) (firstY - segmentHeight));
                    var maxX = Math.Min(bitmapAnalyzer.Width - 1, (int) (lastX + segmentWidth));
                    var maxY = Math.Min(bitmapAnalyzer.Height - 1, (int) (lastY + segmentHeight));
                    var rect = new Rectangle(minX, minY, maxX - minX, maxY - minY);
                    isMapZoomed = true;
                    return rect;
                }
                // A vertical grid was found but no matching horizontal grid, so the map is
                // reported zoomed with no rectangle.
                isMapZoomed = true;
                return Rectangle.Empty;
            }
            isMapZoomed = verticalLines.Count > 1;
            return Rectangle.Empty;
        }

        /// <summary>
        /// Keeps only lines that sit on a common grid. It takes the most frequent gap between
        /// consecutive list entries as the cell size. Each line scores one point for every other
        /// line whose offset lies within 3 pixels of a multiple of that gap. Lines scoring at least
        /// the best score minus one are kept. With fewer than two lines, or a non-positive most
        /// frequent gap, the list is returned unchanged.
        /// </summary>
        private static List<AnalyzedLineInfo> FilterVerticalLines(List<AnalyzedLineInfo> verticalLines)
        {
            var counts = new Dictionary<int, int>();
            // Builds a histogram of consecutive X gaps; with fewer than two lines it stays empty
            // and highestCountValue stays 0.
            for (var i = 0; i < verticalLines.Count - 1; i++)
            {
                var x = (int) (verticalLines[i + 1].X - verticalLines[i].X);
                var c = 0;
                if (counts.ContainsKey(x))
                {
                    c = counts[x];
                    counts.Remove(x);
                }
                c++;
                counts.Add(x, c);
            }
            var highestCount = 0;
            var highestCountValue = 0;
            // Ties between equally frequent gaps keep whichever key the dictionary enumerates
            // first.
            foreach (var keyValue in counts)
            {
                if (keyValue.Value > highestCount)
                {
                    highestCount = keyValue.Value;
                    highestCountValue = keyValue.Key;
                }
            }
            // Also guards the modulo below against division by zero.
            if (highestCountValue > 0)
            {
                var maxCorrect = 0;
                foreach (var a in verticalLines)
                {
                    foreach (var b in verticalLines)
                    {
                        if (b != a)
                        {
                            var diff = (int) (b.X - a.X);
                            // Raises a negative offset by whole gaps so the remainder test below
                            // works on a non-negative value.
                            while (diff < 0)
                            {
                                diff += highestCountValue;
                            }
                            if (diff >= 0)
                            {
                                // Accepts offsets within 3 pixels either side of a multiple of the
                                // gap. With gap 100, diff 203 (remainder 3) and diff 197
                                // (remainder 97 > 96) count, while diff 196 does not.
                                if (diff%highestCountValue < 4 || diff%highestCountValue > highestCountValue - 4)
                                {
                                    // CorrectCount lives on the caller's line objects and is not
                                    // reset here, so scores accumulate if the same objects are
                                    // filtered again.
                                    a.CorrectCount++;
                                    if (a.CorrectCount > maxCorrect)
                                    {
                                        maxCorrect = a.CorrectCount;
                                    }
                                }
                            }
                        }
                    }
                }
                var newFilteredLines = new List<AnalyzedLineInfo>();
                foreach (var line in verticalLines)
                {
                    // Keeps lines within one point of the best. For example, maxCorrect 6 keeps
                    // lines scoring 5 or 6.
                    if (line.CorrectCount > maxCorrect - 2)
                    {
                        newFilteredLines.Add(line);
                    }
                }
                verticalLines = newFilteredLines;
            }
            return verticalLines;
        }

        /// <summary>
        /// Same grid filter as FilterVerticalLines, applied to the Y coordinates of horizontal
        /// lines.
        /// </summary>
        private static List<AnalyzedLineInfo> FilterHorizontalLines(List<AnalyzedLineInfo> horizontalLines)
        {
            var counts = new Dictionary<int, int>();
            for (var i = 0; i < horizontalLines.Count - 1; i++)
            {
                var x = (int) (horizontalLines[i + 1].Y - horizontalLines[i].Y);
                var c = 0;
                if (counts.ContainsKey(x))
                {
                    c = counts[x];
                    counts.Remove(x);
                }
                c++;
                counts.Add(x, c);
            }
            var highestCount = 0;
            var highestCountValue = 0;
            foreach (var keyValue in counts)
            {
                if (keyValue.Value > highestCount)
                {
                    highestCount = keyValue.Value;
                    highestCountValue = keyValue.Key;
                }
            }
            if (highestCountValue > 0)
            {
                var maxCorrect = 0;
                foreach (var a in horizontalLines)
                {
                    foreach (var b in horizontalLines)
                    {
                        if (b != a)
                        {
                            var diff = (int) (b.Y - a.Y);
                            while (diff < 0)
                            {
                                diff += highestCountValue;
                            }
                            if (diff >= 0)
                            {
                                if (diff%highestCountValue < 4 || diff%highestCountValue > highestCountValue - 4)
                                {
                                    a.CorrectCount++;
                                    if (a.CorrectCount > maxCorrect)
                                    {
                                        maxCorrect = a.CorrectCount;
                                    }
                                }
                            }
                        }
                    }
                }
                var newFilteredLines = new List<AnalyzedLineInfo>();
                foreach (var line in horizontalLines)
                {
                    if (line.CorrectCount > maxCorrect - 2)
                    {
                        newFilteredLines.Add(line);
                    }
                }
                horizontalLines = newFilteredLines;
            }
            return horizontalLines;
        }

        /// <summary>
        /// Height/8 is integer division and gives one cell of the padded eight-cell map. For a
        /// 960-high map: 120 * 0.161 + 1 = 20.32, returned as 20.
        /// </summary>
        public float GetExpectedMinPlayerSizeInMap(Rectangle mapRectangle)
        {
            var mapFieldHeight = mapRectangle.Height/8;
            return (int) (0.161f*mapFieldHeight + 1);
        }

        /// <summary>
        /// Upper bound on the player circle size from the same cell height. For a 960-high map: 120
        /// * 0.23 - 1 = 26.6, returned as 26.
        /// </summary>
        public float GetExpectedMaxPlayerSizeInMap(Rectangle mapRectangle)
        {
            var mapFieldHeight = mapRectangle.Height/8;
            return (int) (0.23f*mapFieldHeight - 1);
        }

        /// <summary>
        /// Searches for one marker per color tester and gives each hit an Id equal to its tester's
        /// index (0..3). The hit's position is converted to map units relative to mapRectangle. All
        /// size limits scale with the map width, including the heights. For width 1000: minW 2,
        /// minH 4, maxW 17, maxH 25, skipX 3, skipY 5.
        /// </summary>
        public List<MarkerInfo> FindActiveMarkers(Rectangle mapRectangle, SimpleShapeAnalyzer shapeAnalyzer)
        {
            var markers = new List<MarkerInfo>();
            var widthFactor = 0.014814815f;
            var heightFactor = 0.021296296f;

            var minW = (int) (widthFactor * 0.2f * mapRectangle.Width);
            var minH = (int) (heightFactor * 0.2f * mapRectangle.Width);
            var maxW = (int) (widthFactor * 1.2f * mapRectangle.Width);
            var maxH = (int) (heightFactor * 1.2f * mapRectangle.Width);
            var skipX = (int) (widthFactor * 0.25f * mapRectangle.Width);
            var skipY = (int) (heightFactor * 0.25f * mapRectangle.Width);
            // Parallel lists indexed by id; the Color entries are used only for debug drawing in
            // TryFindMarker.
            var colorTests = new List<ColorTester>();
            var colors = new List<Color>();
            colorTests.Add(new SaturationAndHueColorTesterHSV(48, 55, 0.85f, 1f, 0.85f, 1f));
            colors.Add(Color.FromArgb(240, 208, 0));
            colorTests.Add(new SaturationAndHueColorTesterHSV(190, 210, 0.8f, 1f, 0.8f, 1f));
            colors.Add(Color.FromArgb(0, 170, 233));
            colorTests.Add(new SaturationAndHueColorTesterHSV(95, 115, 0.9f, 1f, 0.7f, 0.85f));
            colors.Add(Color.FromArgb(28, 214, 0));
            colorTests.Add(new SaturationAndHueColorTesterHSV(-3, 5, 0.9f, 1f, 0.8f, 1f));
            colors.Add(Color.FromArgb(255, 0, 0));
            for (var id = 0; id < colorTests.Count; id++)
            {
                var markerInfo = TryFindMarker(shapeAnalyzer, skipX, skipY, minW, minH, maxW, maxH, mapRectangle,
                    colorTests[id], colors[id], id);
                if (markerInfo != null)
                {
                    var ax = ConvertFullScreenToPosX(markerInfo.Position.X, mapRectangle);
                    var ay = ConvertFullScreenToPosY(markerInfo.Position.Y, mapRectangle);

                    markerInfo.Position = new PointF(ax, ay);

                    markers.Add(markerInfo);
                }
            }
            return markers;
        }

        /// <summary>
        /// Returns null when the analyzer reports RectangleF.Empty. Otherwise the marker point is
        /// the horizontal center of the found rectangle, 1.1 heights below its top, just under its
        /// bottom edge. For example, rect (100, 200, 10, 20) gives (105, 222) in screen pixels.
        /// </summary>
        public MarkerInfo TryFindMarker(SimpleShapeAnalyzer shapeAnalyzer, int skipX, int skipY, int minW, int minH,
            int maxW, int maxH, Rectangle mapRectangle, ColorTester colorTester1, Color col1, int id)
        {
            var fieldSize = 10;
            var rect = shapeAnalyzer.FindBestRectangleSurroundingColorTest(skipX, skipY, minW, minH, maxW, maxH,
                mapRectangle.X,
                mapRectangle.Y, mapRectangle.Right, mapRectangle.Bottom, colorTester1);
            if (rect != RectangleF.Empty)
            {
                var marker = new MarkerInfo()
                {
                    Id = id,
                    Position = new PointF(rect.X + rect.Width*0.5f, rect.Y + rect.Height*1.1f)
                };
                // Debug only: draws a 20-pixel-wide, 2-pixel-high bar at the marker point in the
                // marker's color.
                if (DebugSettings.ShapeDebug)
                {
                    DebugScreen.DebugAnalyzer.Analyzer.DrawRectangle(
                        new Rectangle((int) marker.Position.X - fieldSize, (int) marker.Position.Y,
                            fieldSize*2, 2),
                        col1, 2);
                }
                return marker;
            }
            return null;
        }

        /// <summary>
        /// Finds the player circle inside the map within the expected size range. It returns its
        /// center as a fraction of the map size times PUBGMap.mapSize. For map (100, 50, 800, 800)
        /// and circle (496, 446, 8, 8), the center (500, 450) is 400/800 = 0.5 across and down. It
        /// returns PointF.Empty when nothing is found or any exception is thrown.
        /// </summary>
        public PointF FindPlayerPosition(Rectangle mapRectangle, BitmapAnalyzer bitmapAnalyzer)
        {
            try
            {
                var analyzer = new SimpleShapeAnalyzer(bitmapAnalyzer);
                var playerColor = new SimpleSatAndBrigthnessColorTesterHSV(0.0f, 0.5f, 0.8f, 2f);
                Logging.Trace("FindPlayerPosition " + mapRectangle);
                var maxCircleSize = (int) GetExpectedMaxPlayerSizeInMap(mapRectangle);
                var minCircleSize = (int) GetExpectedMinPlayerSizeInMap(mapRectangle);
                // Passes inclusive end coordinates, hence the minus one on right and bottom.
                var playerCircleRect = analyzer.FindCircleWithKnownSize(mapRectangle.X, mapRectangle.Y,
                    mapRectangle.X + mapRectangle.Width - 1, mapRectangle.Y + mapRectangle.Height - 1, playerColor,
                    minCircleSize,
                    maxCircleSize);
                Logging.Trace("FindPlayerPosition2 " + mapRectangle + " " + playerCircleRect + " " + minCircleSize + " " +
                              maxCircleSize);
                if (DrawPlayerPositionDebug && ReleaseSettings.FullDebugMode)
                {
                    bitmapAnalyzer.DrawRectangle(playerCircleRect, Color.FromArgb(255, 0, 0, 0), 2);
                }
                if (playerCircleRect != Rectangle.Empty)
                {
                    // Width/2 and Height/2 use integer division before the float conversion.
                    float diffX = playerCircleRect.X + playerCircleRect.Width/2 - mapRectangle.X;
                    float diffY = playerCircleRect.Y + playerCircleRect.Height/2 - mapRectangle.Y;
                    var relX = diffX/mapRectangle.Width;
                    var relY = diffY/mapRectangle.Height;
                    return new PointF(relX*PUBGMap.mapSize, relY*PUBGMap.mapSize);
                }
            }
            catch (Exception e)
            {
                Logging.Error("exception in fullMapFinder", e);
            }
            return PointF.Empty;
        }

        /// <summary>
        /// Clips mapRectangle to fullScreenMap and searches the clipped area for a circle within
        /// the given size range. It converts the hit's corners to map units relative to the whole
        /// fullScreenMap, not the clipped area. Returns Rectangle.Empty when nothing is found or on
        /// an exception. The map-unit values are truncated to int.
        /// </summary>
        public Rectangle FindWhiteCircle(Rectangle fullScreenMap, Rectangle mapRectangle, SimpleShapeAnalyzer analyzer,
            float expectedSizeMin, float expectedSizeMax)
        {
            var whiteCircleColor = new SimpleSatAndBrigthnessColorTesterHSV(0.0f, 0.2f, 0.8f, 1f);
            try
            {
                Logging.Trace("FindWhiteCircle1 " + mapRectangle);
                var newX = Math.Max(fullScreenMap.Left, mapRectangle.Left);
                var newY = Math.Max(fullScreenMap.Top, mapRectangle.Top);
                var newMaxX = Math.Min(fullScreenMap.Right, mapRectangle.Right);
                var newMaxY = Math.Min(fullScreenMap.Bottom, mapRectangle.Bottom);
                mapRectangle = new Rectangle(newX, newY, newMaxX - newX, newMaxY - newY);

                // Timestamp used only for the trace log of the search duration.
                var dateTime = DateTime.Now;
                if (DebugSettings.FullDebugImage)
                {
                    DebugScreen.DebugAnalyzer.Analyzer.DrawRectangle(mapRectangle, Color.Green, 2);
                }
                var circleRect = analyzer.FindCircleWithUnknownSize(mapRectangle.X, mapRectangle.Y,
                    mapRectangle.Right,
                    mapRectangle.Bottom, whiteCircleColor, (int) expectedSizeMin, (int) expectedSizeMax);
                var duration = (int) (DateTime.Now - dateTime).TotalMilliseconds;
                Logging.Trace("FindWhiteCircle2 in " + duration + " ms " + mapRectangle);
                if (DebugSettings.FullDebugImage)
                {
                    DebugScreen.DebugAnalyzer.Analyzer.DrawRectangle(circleRect, Color.BlueViolet, 2);
                    var debugScreen = DebugScreen.StartDebugGraphics();
                    debugScreen.DrawEllipse(Pens.Red, circleRect);
                    DebugScreen.StopDebugGraphics(debugScreen);
                }
                Logging.Trace("FindWhiteCircle3 " + mapRectangle);
                if (circleRect == Rectangle.Empty)
                {
                    return circleRect;
                }
                // Converts the two opposite corners separately so width and height come out as
                // differences in map units.
                var newPosX = ConvertFullScreenToPosX(circleRect.X, fullScreenMap);
                var newPosY = ConvertFullScreenToPosY(circleRect.Y, fullScreenMap);

                var newPosRight = ConvertFullScreenToPosX(circleRect.X + circleRect.Width, fullScreenMap);
                var newPosBottom = ConvertFullScreenToPosY(circleRect.Y + circleRect.Height, fullScreenMap);
                Logging.Trace("FindWhiteCircle4 " + mapRectangle);
                return new Rectangle((int) newPosX, (int) newPosY,
                    (int) (newPosRight - newPosX), (int) (newPosBottom - newPosY));
            }
            catch (Exception e)
            {
                Logging.Error("FindWhiteCircle exception ", e);
                return Rectangle.Empty;
            }
        }


        /// <summary>
        /// Example: fullScreenMap X 100, Width 800, x 500 gives (400/800) * mapSize = 0.5 *
        /// mapSize. x is float, so the division is not truncated.
        /// </summary>
        private float ConvertFullScreenToPosX(float x, Rectangle fullScreenMap)
        {
            return ((x - fullScreenMap.X)/fullScreenMap.Width)*PUBGMap.mapSize;
        }

        /// <summary>
        /// Same conversion on the vertical axis, using the rectangle's Y and Height.
        /// </summary>
        private float ConvertFullScreenToPosY(float x, Rectangle fullScreenMap)
        {
            return ((x - fullScreenMap.Y)/fullScreenMap.Height)*PUBGMap.mapSize;
        }
    }
}
