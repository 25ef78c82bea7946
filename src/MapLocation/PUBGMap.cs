/*
 * Finds where a screenshot's partial map view sits on a stored full map: it first matches coarse
 * palette indices, then breaks ties with a pixel-level comparison. LoadMap reduces a full map
 * image to two grids. MapColors is a 160x160 grid with one palette index per quarter of each of
 * the 80x80 fields. PixelColors is an 864x864 grid of 6x6 block averages. LoadMapFromData and
 * SaveMapToData read and write both grids and the palette in binary form. The palette must be
 * loaded (LoadPalette or LoadMapFromData) before any index lookup, since both build the
 * color-to-index table. PUBGMapImageLocationFinder.Find turns the visible screen cells into a test
 * array with CalculateSubSegment, slides it over MapColors in PrepareBestLocationSearch, narrows
 * the candidates with FindBestLocation and ranks any that remain with FindBestLocationByDetails; a
 * second PUBGMap passed as pubgMapRed serves mostly-red cells, whose indices are tagged by adding
 * 1000.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SensorShared.Analyzer;

using System.Linq;
using Newtonsoft.Json.Linq;
using System.IO;
using PUBGSensor.PUBG.Ingame.Analysis.MapLocation;
using SensorCore;

namespace PUBGSensor.MapLocation
{
    public class PUBGMap
    {
        /// <summary>
        /// Side length, in map-image pixels, of the square block averaged into one PixelColors
        /// entry; 5184 / 6 gives the 864-entry rows of pixelColorMapSize.
        /// </summary>
        public const int PixelColorZoomFac = 6;
        public const float PixelColorZoomRezi = 1.0f / PixelColorZoomFac;
        public static int mapSize = 5184;

        /// <summary>
        /// Width of one of the 80 fields in map-image pixels: 5184 / 80 = 64.8, kept fractional so
        /// that each field origin is rounded on its own.
        /// </summary>
        public static float mapGridW = (float)mapSize / 80;

        public static int subSegments = 2;
        public static int padding = 4;

        /// <summary>
        /// Sampled interior of a field once padding is removed from both sides: (int)(64.8 - 8) =
        /// 56, halved into segW = 28, so each field yields a 2x2 block of 28x28-pixel quarters.
        /// </summary>
        public static int innerW = (int)(mapGridW - padding * 2);

        public static int segW = innerW / subSegments;
        public static int fields = 80;

        /// <summary>
        /// Same value as mapGridW (64.8); FindBestLocationByDetails uses it to turn field offsets
        /// back into map-image pixels.
        /// </summary>
        public static float mapSizePerField = (float)mapSize / fields;

        public static double CoordToPixelPosition = 1.5679012345679013;
        public static int pixelColorMapSize = mapSize / PixelColorZoomFac;

        /// <summary>
        /// Bitmap given to LoadMap; DrawResultingLocations draws on it, so it is null until LoadMap
        /// has run.
        /// </summary>
        private Bitmap _img;
        private readonly Dictionary<int, List<Color>> closestColors = new Dictionary<int, List<Color>>();
        private readonly List<Color> paletteColors = new List<Color>();
        /// <summary>
        /// Maps each palette color to its position in paletteColors; GetPaletteColorIdx returns -1
        /// for any color missing here, so the table must be rebuilt whenever paletteColors changes.
        /// </summary>
        private readonly Dictionary<Color, int> paletteColorsHash = new Dictionary<Color, int>();
        /// <summary>
        /// Grid of palette indices, 80 fields times 2 quarters per axis, indexed [x, y]; -1 where a
        /// quarter could not be classified, and 1000 or more is never stored here because LoadMap
        /// passes no red map.
        /// </summary>
        public int[,] MapColors;
        /// <summary>
        /// Row-major bytes, one per 6x6 map-image block, read as [x + y * 864].
        /// </summary>
        public byte[] PixelColors;

        /// <summary>
        /// Appends each color of the bitmap, scanned column by column, on its first occurrence, so
        /// a color's palette index is its order of discovery.
        /// </summary>
        public void LoadPalette(Bitmap imgForPalette)
        {
            var mod = new BitmapAnalyzer();
            mod.Begin(imgForPalette);

            Dictionary<Color, int> colors = new Dictionary<Color, int>();

            for (int x = 0; x < imgForPalette.Width; ++x)
            {
                for (int y = 0; y < imgForPalette.Height; ++y)
                {
                    var color = mod.GetColor_(x, y);
                    if (!colors.ContainsKey(color))
                    {
                        colors.Add(color, paletteColors.Count);
                        paletteColors.Add(color);
                    }
                }
            }

            mod.End();

            // Builds the lookup tables; without them GetPaletteColorIdx finds no index.
            PostprocessPalette();
        }

        /// <summary>
        /// Rebuilds the color-to-index table in palette order and files each color under its
        /// GetClosestColorKey bucket; Dictionary.Add throws on a repeated key, so paletteColors
        /// must hold distinct colors.
        /// </summary>
        private void PostprocessPalette()
        {
            paletteColorsHash.Clear();
            var i = 0;
            foreach (var color in paletteColors)
            {
                paletteColorsHash.Add(color, i++);
                var closestKey = GetClosestColorKey(color.R, color.G, color.B);
                if (!closestColors.ContainsKey(closestKey))
                {
                    closestColors.Add(closestKey, new List<Color>());
                }
                closestColors[closestKey].Add(color);
            }
        }

        /// <summary>
        /// Coarse key: each channel is divided by 16, rounded with midpoints going to even, and the
        /// three are summed, giving 0 to 48. For example (200, 100, 30) gives 12.5→12, 6.25→6 and
        /// 1.875→2, so the key is 20; different colors can share a key because only the sum is
        /// kept.
        /// </summary>
        public static int GetClosestColorKey(int r, int g, int b)
        {
            var a = (int)Math.Round((r / 16.0));
            var c = (int)Math.Round((g / 16.0));
            var d = (int)Math.Round((b / 16.0));
            return a + c + d;
        }

        /// <summary>
        /// Reads the layout SaveMapToData writes: an Int32 palette count, then that many R,G,B byte
        /// triples (alpha set to 255), then 160x160 Int32 indices with x as the outer loop. The
        /// second file is 864*864 raw bytes with no header, and the palette read here is appended
        /// to any colors already present.
        /// </summary>
        public void LoadMapFromData(string fileName, string fileName2)
        {
            MapColors = new int[subSegments * fields, subSegments * fields];
            using (var fs = File.Open(fileName, FileMode.Open, FileAccess.Read))
            using (var br = new BinaryReader(fs))
            {
                var len = br.ReadInt32();
                for (int i = 0; i < len; i++)
                {
                    var a = br.ReadByte();
                    var b = br.ReadByte();
                    var c = br.ReadByte();
                    paletteColors.Add(Color.FromArgb(255, a, b, c));
                }

                for (int x = 0; x < subSegments * fields; ++x)
                {
                    for (int y = 0; y < subSegments * fields; ++y)
                    {
                        MapColors[x, y] = br.ReadInt32();
                    }
                }
            }

            using (var fs = File.Open(fileName2, FileMode.Open, FileAccess.Read))
            using (var br = new BinaryReader(fs))
            {
                // ReadBytes returns fewer bytes when the file is shorter than 864*864, so the file
                // must be at least that long for the later [x + y * 864] indexing.
                PixelColors = br.ReadBytes(pixelColorMapSize * pixelColorMapSize);
            }

            PostprocessPalette();
        }

        /// <summary>
        /// Writes the layout LoadMapFromData reads back, replacing existing files because of
        /// FileMode.Create; PixelColors is written without a length prefix, which is why loading
        /// reads a fixed 864*864 bytes.
        /// </summary>
        public void SaveMapToData(string fileName, string fileName2)
        {
            using (var fs = File.Open(fileName, FileMode.Create))
            using (var br = new BinaryWriter(fs))
            {
                br.Write(paletteColors.Count);
                foreach (var color in paletteColors)
                {
                    br.Write(color.R);
                    br.Write(color.G);
                    br.Write(color.B);
                }

                for (int x = 0; x < subSegments * fields; ++x)
                {
                    for (int y = 0; y < subSegments * fields; ++y)
                    {
                        br.Write(MapColors[x, y]);
                    }
                }
            }

            using (var fs = File.Open(fileName2, FileMode.Create))
            using (var br = new BinaryWriter(fs))
            {
                br.Write(PixelColors);
            }
        }

        /// <summary>
        /// Builds both grids from a full map image sampled up to 5184 pixels on each axis, paints
        /// black field borders into it and saves it as result1.png; the palette must already be
        /// loaded because each quarter is matched against it.
        /// </summary>
        public void LoadMap(Bitmap img)
        {
            MapColors = new int[subSegments * fields, subSegments * fields];
            PixelColors = new byte[pixelColorMapSize * pixelColorMapSize];
            _img = img;
            var mod = new BitmapAnalyzer();
            mod.Begin(img);


            // Entry (x, y) takes GetAverageGreen of the 6x6 block starting at (6x, 6y); for
            // example entry (10, 2) covers pixels 60..65 by 12..17 and is stored at 10 + 2*864.
            for (var x = 0; x < pixelColorMapSize; ++x)
            {
                for (var y = 0; y < pixelColorMapSize; ++y)
                {
                    PixelColors[x + y * pixelColorMapSize] =
                        mod.GetAverageGreen(x * PixelColorZoomFac, y * PixelColorZoomFac, PixelColorZoomFac, PixelColorZoomFac);
                }
            }

            for (var gridX = 0; gridX < fields; ++gridX)
            {
                for (var gridY = 0; gridY < fields; ++gridY)
                {
                    // Field origin rounded from steps of 64.8: field 3 starts at round(194.4) =
                    // 194, field 4 at round(259.2) = 259.
                    var fieldX = (int)Math.Round(gridX * mapGridW);
                    var fieldY = (int)Math.Round(gridY * mapGridW);

                    // Quarters start inside the padding, so quarter (segX, segY) samples offsets 4
                    // + 28*seg through 31 + 28*seg of the field.
                    var seg1X = fieldX + padding;
                    var seg1Y = fieldY + padding;

                    var segmentIdx = new int[subSegments, subSegments];

                    // foreach subsegment
                    for (var segX = 0; segX < subSegments; ++segX)
                    {
                        for (var segY = 0; segY < subSegments; ++segY)
                        {
                            // calc average color from subsegment
                            MapColors[gridX * subSegments + segX, gridY * subSegments + segY] = CalculateSubSegment(seg1X, segX, seg1Y, segY, mod, segmentIdx, 1, null);
                        }
                    }

                    // draw the border one
                    fieldX = (int)Math.Round(gridX * mapGridW);
                    fieldY = (int)Math.Round(gridY * mapGridW);
                    // The border is painted only after this field's quarters are sampled, and it
                    // covers offsets below 4 or above 60.8 (x runs up to 64), so it never overlaps
                    // the 4..59 sampling range of any field.
                    for (int x = 0; x < mapGridW; ++x)
                    {
                        for (int y = 0; y < mapGridW; ++y)
                        {
                            if (x < padding || y < padding || x > mapGridW - padding || y > mapGridW - padding)
                            {
                                mod.SetColor(fieldX + x, fieldY + y, Color.FromArgb(255, 0, 0, 0));
                            }
                        }
                    }
                }
            }
            mod.End();
            // Image.Save overwrites any earlier result1.png in the app data folder.
            img.Save(Directories.AppData + "result1.png");
        }

        /// <summary>
        /// Classifies one quarter of a field by sampling segW x segW = 784 pixels from (cx, cy)
        /// plus the quarter's offset, scaled by sizeFac (1 for the map image, screen grid width /
        /// 64.8 for a screenshot). It averages their RGB and returns the nearest palette index,
        /// which it also stores in segmentIdx. The result is -1 when overlay rule hits exceed 15,
        /// and an otherMapRed index plus 1000 when over half the pixels are strong red.
        /// </summary>
        public int CalculateSubSegment(float cx, int subSegX, float cy, int subSegY, BitmapAnalyzer mod, int[,] segmentIdx, float sizeFac, PUBGMap otherMapRed)
        {
            var avgR = 0;
            var avgG = 0;
            var avgB = 0;
            int c = 0;
            int ignoreC = 0;
            int redRegionSize = 0;
            int maxX = 0;
            int maxY = 0;

            for (int dX = 0; dX < segW; ++dX)
            {
                for (int dY = 0; dY < segW; ++dY)
                {
                    c++;

                    // Scales the quarter-local offset; for example with sizeFac 1.25, cx 100,
                    // subSegX 1 and dX 3: 100 + (28 + 3) * 1.25 = 138.75, rounded to 139.
                    var pX = (int)Math.Round(cx + (subSegX * segW + dX) * sizeFac);
                    var pY = (int)Math.Round(cy + (subSegY * segW + dY) * sizeFac);
                    var col = mod.GetFullColor(pX, pY);

                    // manual recognition
                    var recognized = CheckForIgnoredColors(col);
                    // Red pixels are counted only when otherMapRed is given, which keeps the red
                    // branch below from dereferencing null; a pixel qualifies when R exceeds 100
                    // and twice both G and B, for example (180, 60, 40).
                    if (recognized == 0 && col.R > col.G * 2 && col.R > col.B * 2 && col.R > 100 && otherMapRed != null)
                    {
                        // underground outline color
                        redRegionSize++;
                    }
                    // Overlay hits are summed, yet the ignored pixels still enter the average
                    // below.
                    ignoreC += recognized;

                    avgR += col.R;
                    avgG += col.G;
                    avgB += col.B;

                    if (pX > maxX) { maxX = pX; }
                    if (pY > maxY) { maxY = pY; }
                }
            }
            // c counts every sample (segW * segW), and the integer division truncates each
            // average.
            avgR /= c; avgG /= c; avgB /= c;

            int calculatedIdx = -1;
            Color CalcCol = Color.DeepPink;
            // With at most 15 overlay hits, a quarter that is more than half red (over 392 of 784)
            // uses otherMapRed; otherwise it is matched to this palette only if red plus overlay
            // hits stay within 15, for example 10 and 3. Anything else leaves -1 and DeepPink.
            if (ignoreC <= 15)
            {
                if (redRegionSize * 2 > c)
                {
                    calculatedIdx = otherMapRed.GetPaletteColorIdx(avgR, avgG, avgB);
                    CalcCol = otherMapRed.GetPaletteColor(calculatedIdx);
                    // The +1000 tag lets PrepareBestLocationSearch compare this entry against
                    // otherMapRed's grid; a -1 from the red palette stays -1.
                    if (calculatedIdx >= 0) calculatedIdx += 1000;
                }
                else if(redRegionSize + ignoreC <= 15)
                {
                    calculatedIdx = GetPaletteColorIdx(avgR, avgG, avgB);
                    CalcCol = GetPaletteColor(calculatedIdx);
                }
            }
            segmentIdx[subSegX, subSegY] = calculatedIdx;

            // Debug only: paints the chosen color over the top half of the quarter, since dY stops
            // at segW / 2; that color is Aqua when a lookup gave -1 and DeepPink when the quarter
            // was skipped.
            if (DebugSettings.MapIndexColorDebug)
            {
                for (int dX = 0; dX < segW / 1; ++dX)
                {
                    for (int dY = 0; dY < segW / 2; ++dY)
                    {
                        var pX = (int)Math.Round(cx + (subSegX * segW + dX) * sizeFac);
                        var pY = (int)Math.Round(cy + (subSegY * segW + dY) * sizeFac);
                        mod.SetColor(pX, pY, CalcCol);
                    }
                }
            }
            return segmentIdx[subSegX, subSegY];
        }

        /// <summary>
        /// Counts how many of the six overlay color rules the pixel meets, so one pixel can add
        /// more than 1 to the caller's total; hue, brightness and saturation come from the
        /// HsvColor.
        /// </summary>
        private static int CheckForIgnoredColors(HsvColor col)
        {
            int ignoreC = 0;
            var hue = col.Hue;
            if (col.R > 249 && col.G > 200 && col.G < 228 && col.B < 30)
            {
                // Zone (white) color
                ignoreC++;
            }
            if (col.B > 240 && col.G > 160 && col.G < 175 && col.R < 10)
            {
                // target design next to comp-map (icon on the right side)
                ignoreC++;
            }
            if (col.B > 190 && col.R < 25 && col.G < 25)
            {
                // ping color
                ignoreC++;
            }
            if (hue > 102f && hue < 112f && col.Brightness > 0.65f && col.Saturation > 0.8f)
            {
                // player icon color
                ignoreC++;
            }
            if (hue > 155f && hue < 179f && col.Brightness > 0.6f && col.Saturation > 0.7f)
            {
                // hp? bar
                ignoreC++;
            }
            if (col.R > 240 && col.G > 240 && col.B > 240)
            {
                // white
                ignoreC++;
            }
            return ignoreC;
        }

        /// <summary>
        /// Squared RGB distance, which is enough because only the ordering matters; for example
        /// (10, 20, 30) against (13, 16, 30) gives 9 + 16 + 0 = 25, and the maximum is 3 * 255² =
        /// 195075.
        /// </summary>
        private int GetColorDistance(int r, int g, int b, int r2, int g2, int b2)
        {
            return (r - r2) * (r - r2) + (g - g2) * (g - g2) + (b - b2) * (b - b2);
        }

        /// <summary>
        /// Linear nearest-color search: -1 marks "no best yet", and the strict &lt; keeps the
        /// earliest of equally close colors. The winner becomes an index through paletteColorsHash,
        /// so an empty palette or an unbuilt table yields -1.
        /// </summary>
        public int GetPaletteColorIdx(int avgR, int avgG, int avgB)
        {
            int bestDiff = -1;
            var bestCol = Color.Aqua;
            // get closest color in map set with sub pixel values
            foreach (var col in paletteColors)
            {
                var diffSum = GetColorDistance(col.R, col.G, col.B, avgR, avgG, avgB);
                if (diffSum < bestDiff || bestDiff == -1)
                {
                    bestDiff = diffSum;
                    bestCol = col;
                }
            }
            if (paletteColorsHash.ContainsKey(bestCol))
            {
                return paletteColorsHash[bestCol];
            }
            return -1;
        }

        /// <summary>
        /// Negative indices map to Aqua; an index past the end of the palette throws
        /// ArgumentOutOfRangeException from the list.
        /// </summary>
        public Color GetPaletteColor(int idx)
        {
            if (idx >= 0)
            {
                return paletteColors[idx];
            }
            return Color.Aqua;
        }

        /// <summary>
        /// Caps the value at 255; values below zero pass through unchanged.
        /// </summary>
        public static int PrepareAvg(int col)
        {
            var avgC = col;
            if (avgC > 255)
            {
                avgC = 255;
            }
            return avgC;
        }

        /// <summary>
        /// Quantizes to steps of 32, for example 100 / 32 = 3.125 → 3.
        /// </summary>
        static int Angleichen(int val)
        {
            return (int)Math.Round(val / 32.0f);
        }

        /// <summary>
        /// Joins a 2x2 index block in the order [0,0], [1,0], [0,1], [1,1], for example
        /// "3_5_-1_1007"; the array must be at least 2x2.
        /// </summary>
        public static string CalculateColorKey(int[,] segmentIdx)
        {
            return segmentIdx[0, 0] + "_" + segmentIdx[1, 0] + "_" + segmentIdx[0, 1] + "_" + segmentIdx[1, 1];
        }

        /// <summary>
        /// Quantizes each channel to steps of 32 (0 to 8) and appends the quarter position; for
        /// example (200, 100, 30) at (1, 0) gives "6_3_1_1_0".
        /// </summary>
        string GetColorKey(int avgR, int avgG, int avgB, int segmentX, int segmentY)
        {
            var r = (int)Math.Round(avgR / 32.0f);
            var g = (int)Math.Round(avgG / 32.0f);
            var b = (int)Math.Round(avgB / 32.0f);
            return r + "_" + g + "_" + b + "_" + segmentX + "_" + segmentY;
        }

        /// <summary>
        /// Screen-to-map scale: a screen grid cell 81 pixels wide gives 81 / 64.8 = 1.25, which
        /// CalculateSubSegment multiplies into its offsets.
        /// </summary>
        public float CalculateSizeFacByGridWidth(int gridW)
        {
            return (float)gridW / mapGridW;
        }

        /// <summary>
        /// Marks each result with a 20x20 square at its X, Y on the bitmap kept by LoadMap, colored
        /// by position in the list through ColorFromIndex, then saves result2.png.
        /// </summary>
        public void DrawResultingLocations(List<PossiblePos> results)
        {
            var analy = new BitmapAnalyzer();
            analy.Begin(_img);
            int c = 0;
            foreach (var r in results)
            {
                ++c;
                var col = ColorFromIndex(c);
                for (int x = 0; x < 20; ++x)
                {
                    for (int y = 0; y < 20; ++y)
                    {
                        analy.SetColor(r.X + x, r.Y + y, col);
                    }
                }
            }
            analy.End();
            _img.Save(Directories.AppData + "result2.png");
        }

        /// <summary>
        /// 1 gives red, 2 aqua, 3 aquamarine and 4 blue, and anything else gives opaque white; the
        /// caller's counter starts at 1.
        /// </summary>
        private Color ColorFromIndex(int idx)
        {
            if (idx == 1)
            {
                return Color.Red;
            }
            if (idx == 2)
            {
                return Color.Aqua;
            }
            if (idx == 3)
            {
                return Color.Aquamarine;
            }
            if (idx == 4)
            {
                return Color.Blue;
            }
            return Color.FromArgb(255, 255, 255, 255);
        }

        /// <summary>
        /// Slides the w x h field test block over every field offset of the 80x80 map, counts
        /// matching quarters and groups the offsets by hit count. An entry of 1000 or more is
        /// checked against pubgMapRed's grid once the tag is removed, so pubgMapRed may be null
        /// only when no such entry exists. The groups are returned when some offset scores more
        /// than 30, otherwise null, and bestHit receives the top score either way.
        /// </summary>
        public Dictionary<int, List<Point>> PrepareBestLocationSearch(int[,] testArray, int w, int h, out int bestHit, PUBGMap pubgMapRed)
        {
            bestHit = 0;
            Dictionary<int, List<Point>> results = new Dictionary<int, List<Point>>();
            // The last possible offset, fields - w, is tested too, so a grid at the map's right or
            // bottom edge is found.
            for (int testX = 0; testX <= fields - w; ++testX)
            {
                for (int testY = 0; testY <= fields - h; ++testY)
                {
                    var x = 0;
                    for (var dX = 0; dX < w * subSegments; ++dX)
                    {
                        for (var dY = 0; dY < h * subSegments; ++dY)
                        {
                            // Field offset converted to quarter units: testX 10 and dX 3 read map
                            // column 23.
                            var mapColX = (testX) * subSegments + dX;
                            var mapColY = (testY) * subSegments + dY;

                            var testCol = testArray[dX, dY];
                            if (MapColors[mapColX, mapColY] == testCol)
                            {
                                x++;
                            } else if (testCol >= 1000 && pubgMapRed.MapColors[mapColX, mapColY] == testCol - 1000)
                            {
                                x++;
                            }
                        }
                    }

                    // Only offsets with more than 30 matching quarters are kept; for a 3x3 field
                    // view that means at least 31 of 36.
                    if (x > 30)
                    {
                        if (!results.ContainsKey(x))
                        {
                            results.Add(x, new List<Point>());
                        }
                        results[x].Add(new Point(testX, testY));
                    }

                    if (x > bestHit)
                    {
                        bestHit = x;
                    }
                }
            }
            if (bestHit > 30)
            {
                return results;
            }
            return null;
        }

        /// <summary>
        /// Gathers points from hit count "from" down to "to", best first. The limit is checked only
        /// before each further non-empty group, so one group can push the total past 100, and null
        /// comes back only when another group follows; for example groups 40 (3 points), 39 (120)
        /// and 38 (5) collect 123 points, then return null at 38.
        /// </summary>
        public List<Point> FindBestLocation(Dictionary<int, List<Point>> results, int from, int to)
        {
            var c = 0;
            List<Point> compiledPoints = new List<Point>();
            for (int i = from; i >= to; --i)
            {
                if (results.ContainsKey(i))
                {
                    if (c > 100)
                    {
                        return null;
                    }
                    foreach (var poss in results[i])
                    {
                        compiledPoints.Add(poss);
                    }
                    c += results[i].Count;
                }
            }
            return compiledPoints;
        }

        /// <summary>
        /// Separates candidate field offsets by comparing the screen with PixelColors. In each
        /// quarter whose test entry is not -1, it takes GetAverageGreen of 6x6 screen blocks every
        /// 6 map pixels (5 x 5 samples per 28-pixel quarter) and adds, for every candidate, the
        /// absolute difference to the matching PixelColors byte. At least two candidates are needed
        /// for the final comparison.
        /// </summary>
        public Point FindBestLocationByDetails(BitmapAnalyzer analyzer,
            List<Point> possibleResults, PUBGMap pubgMapRed, int[,] testArray, int firstGridX, int firstGridY, int gridW, int gridH, int gridCountW, int gridCountH, Rectangle mapPosition, float sizeFac)
        {
            List<PossibleTempResult> possibleRes = new List<PossibleTempResult>();
            foreach (var p in possibleResults)
            {
                possibleRes.Add(new PossibleTempResult
                {
                    Point = p,
                });
            }

            // Counts samples, which are the same for every candidate, and becomes the divisor for
            // the mean error.
            int dropper = 0;
            for (int countX = 0; countX < gridCountW; ++countX)
            {
                var fieldX = firstGridX + countX * gridW;
                for (int countY = 0; countY < gridCountH; ++countY)
                {
                    var fieldY = firstGridY + countY * gridH;

                    // Map-image offset of this cell within the view, for example countX 2 gives
                    // (int)129.6 = 129.
                    var borderW = (int)(countX * mapSizePerField);
                    var borderH = (int)(countY * mapSizePerField);

                    var segmentX = fieldX;
                    var segmentY = fieldY;
                    // for each segment..
                    for (int segX = 0; segX < subSegments; ++segX)
                    {
                        for (int segY = 0; segY < subSegments; ++segY)
                        {
                            var b1X = segX * segW + padding;
                            var b1Y = segY * segW + padding;

                            // only test the area included in search
                            if (testArray[countX * subSegments + segX, countY * subSegments + segY] != -1)
                            {
                                // calc average screen color
                                for (int dX = 0; dX < segW; dX += PixelColorZoomFac)
                                {
                                    for (int dY = 0; dY < segW; dY += PixelColorZoomFac)
                                    {
                                        // Screen position scales the quarter's map offset, padding
                                        // included, by sizeFac; for example segX 1, dX 6 and
                                        // sizeFac 1.25 give segmentX + (int)(38 * 1.25) = segmentX
                                        // + 47.
                                        var sX = segmentX + (int)((b1X + dX) * sizeFac);
                                        var sY = segmentY + (int)((b1Y + dY) * sizeFac);

                                        var mX = borderW + segX * segW + (int)(dX);
                                        var mY = borderH + segY * segW + (int)(dY);
                                        var avg = analyzer.GetAverageGreen(sX, sY, PixelColorZoomFac, PixelColorZoomFac);

                                        foreach (var pos in possibleRes)
                                        {
                                            // comp to positions in buffer
                                            var fromX = (int)(pos.Point.X * mapSizePerField + mX + padding);
                                            var fromY = (int)(pos.Point.Y * mapSizePerField + mY + padding);

                                            // fromX is the candidate's field offset times 64.8
                                            // plus the in-view offset and padding, and dividing by
                                            // 6 gives the PixelColors cell; for example candidate
                                            // X 10 and mX 40 give (int)(648 + 40 + 4) = 692, so
                                            // column 115.
                                            var fX = (int)(fromX * PixelColorZoomRezi);
                                            var fY = (int)(fromY * PixelColorZoomRezi);

                                            var mapCol = PixelColors[fX + fY * pixelColorMapSize];

                                            pos.OverallErrors += Math.Abs(avg - mapCol);
                                        }
                                        ++dropper;
                                    }
                                }

                            }
                        }
                    }
                }
            }

            foreach (var res in possibleRes)
            {
                // Turns the sum into the mean error times 1000; for example a total of 130 over 25
                // samples gives 130000 / 25 = 5200.
                res.OverallErrors = (int)((float)(res.OverallErrors * 1000L) / dropper);
            }

            // Ascending order, so possibleRes[0] has the lowest mean error.
            possibleRes.Sort((PossibleTempResult a,PossibleTempResult b) => {
                return (int)(a.OverallErrors - b.OverallErrors);
            });

            // The best candidate wins only if its score is more than 2000 below the runner-up's:
            // 5200 against 7300 passes and 5200 against 7100 does not, and Point.Empty (0, 0)
            // tells Find that no decision was reached.
            if (possibleRes[0].OverallErrors + 2000 < possibleRes[1].OverallErrors)
            {
                return possibleRes[0].Point;
            }
            return Point.Empty;
        }
    }

    /// <summary>
    /// Turns one screenshot's visible map grid into a field offset on the 80x80 map.
    /// </summary>
    class PUBGMapImageLocationFinder
    {
        /// <summary>
        /// Reads each visible quarter of the gridCountW x gridCountH screen cells into testArray,
        /// where the top-left cell sits at firstGridX, firstGridY and each cell is gridW x gridH
        /// pixels. It then runs the coarse search and returns the field offset (testX, testY) of
        /// the best match, or Point.Empty when no offset scores over 30 or no decision is reached.
        /// Candidates within 2 hits of the top score are tried first, and the window widens to 3 if
        /// the detailed comparison cannot separate them.
        /// </summary>
        public static Point Find(BitmapAnalyzer mod, PUBGMap pubgMap, PUBGMap pubgMapRed, int firstGridX, int firstGridY, int gridW, int gridH, int gridCountW, int gridCountH, Rectangle mapPosition)
        {
            // Only gridW sets the scale, which is applied to both axes.
            var sizeFac = pubgMap.CalculateSizeFacByGridWidth(gridW);

            var searchResults = new CombinedSearchResult();
            searchResults.Init(gridCountW, gridCountH);

            // Two entries per cell on each axis, matching the quarter layout of MapColors.
            var testArray = new int[gridCountW * PUBGMap.subSegments, gridCountH * PUBGMap.subSegments];

            // loop all fields
            for (int c1 = 0; c1 < gridCountW; ++c1)
            {
                int c1X = firstGridX + c1 * gridW;
                for (int c2 = 0; c2 < gridCountH; ++c2)
                {
                    int c2Y = firstGridY + c2 * gridH;

                    var x1 = c1X;
                    var y1 = c2Y;
                    var x2 = c1X + gridW;
                    var y2 = c2Y + gridH;

                    // draw rectangle for field
                    if (DebugSettings.MapIndexColorDebug)
                        for (int dX = 0; dX < (PUBGMap.padding * sizeFac); ++dX)
                    {
                        for (int y = y1; y < y2; ++y)
                        {
                            if (IsInMap(mapPosition, x1 + dX, y))
                            {
                                mod.SetColor(x1 + dX, y, Color.FromArgb(255, 0, 0, 0));
                            }

                            if (IsInMap(mapPosition, x2 - dX, y))
                            {
                                mod.SetColor(x2 - dX, y, Color.FromArgb(255, 0, 0, 0));
                            }
                        }
                        for (int x = x1; x < x2; ++x)
                        {
                            if (IsInMap(mapPosition, x, y1 + dX))
                            {
                                mod.SetColor(x, y1 + dX, Color.FromArgb(255, 0, 0, 0));
                            }

                            if (IsInMap(mapPosition, x, y2 - dX))
                            {
                                mod.SetColor(x, y2 - dX, Color.FromArgb(255, 0, 0, 0));
                            }
                        }
                    }
                    // finished rectangle for field

                    var subSegs = new int[PUBGMap.subSegments, PUBGMap.subSegments];

                    for (var segX = 0; segX < PUBGMap.subSegments; ++segX)
                    {
                        for (var segY = 0; segY < PUBGMap.subSegments; ++segY)
                        {
                            // Screen span of the quarter's samples; for example x1 500, segX 1 and
                            // sizeFac 1.25 give 500 + 32 * 1.25 = 540 to 500 + 60 * 1.25 = 575.
                            var xx1 = x1 + (segX * PUBGMap.segW + PUBGMap.padding) * sizeFac;
                            var xx2 = x1 + ((segX + 1) * PUBGMap.segW + PUBGMap.padding) * sizeFac;
                            var yy1 = y1 + (segY * PUBGMap.segW + PUBGMap.padding) * sizeFac;
                            var yy2 = y1 + ((segY + 1) * PUBGMap.segW + PUBGMap.padding) * sizeFac;

                            // A quarter is read only when its whole span lies inside mapPosition;
                            // partly visible quarters get -1, which FindBestLocationByDetails
                            // skips.
                            if (xx1 >= mapPosition.X && xx2 < mapPosition.Right &&
                                yy1 >= mapPosition.Y && yy2 < mapPosition.Bottom)
                            {
                                testArray[c1 * PUBGMap.subSegments + segX, c2 * PUBGMap.subSegments + segY] = pubgMap.CalculateSubSegment(
                                x1 + PUBGMap.padding * sizeFac, segX,
                                y1 + PUBGMap.padding * sizeFac, segY, mod, subSegs, sizeFac, pubgMapRed);
                            } else
                            {
                                testArray[c1 * PUBGMap.subSegments + segX, c2 * PUBGMap.subSegments + segY] = -1;
                            }
                        }
                    }
                }
            }

            int bestHit = 0;
            var possibleResults = pubgMap.PrepareBestLocationSearch(testArray, gridCountW, gridCountH, out bestHit, pubgMapRed);
            if (possibleResults == null)
            {
                return Point.Empty;
            }

            // Candidates scoring from bestHit down to bestHit - 2; null when more than 100 points
            // pile up.
            var locations = pubgMap.FindBestLocation(possibleResults, bestHit, bestHit - 2);
            if (locations != null && locations.Count > 0)
            {
                // A single candidate needs no detailed comparison, which itself needs at least
                // two.
                if (locations.Count == 1)
                {
                    return locations[0];
                }

                var best = pubgMap.FindBestLocationByDetails(mod, locations, pubgMapRed, testArray, firstGridX, firstGridY, gridW, gridH, gridCountW, gridCountH, mapPosition, sizeFac);
                if (best == Point.Empty)
                {
                    // Widens the window to 3 below the top score; if too many points come back,
                    // best stays Point.Empty.
                    locations = pubgMap.FindBestLocation(possibleResults, bestHit, bestHit - 3);
                    if (locations != null && locations.Count > 0)
                    {
                        if (locations.Count == 1)
                        {
                            return locations[0];
                        }

                        best = pubgMap.FindBestLocationByDetails(mod, locations, pubgMapRed, testArray, firstGridX, firstGridY, gridW, gridH, gridCountW, gridCountH, mapPosition, sizeFac);
                    }
                }

                return best;
            }
            return Point.Empty;
        }

        /// <summary>
        /// Strict bounds, so the rectangle's left column and top row count as outside, unlike the
        /// inclusive X and Y check used for quarters.
        /// </summary>
        private static bool IsInMap(Rectangle mapPosition, int x, int y)
        {
            return x > mapPosition.X && y > mapPosition.Y && x < mapPosition.Right && y < mapPosition.Bottom;
        }
    }

    public class SingleSearchResult
    {
        public List<PossiblePos> PossiblePoses;
    }
}
