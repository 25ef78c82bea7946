/*
 * Draws 1920x1080 frames for the sensor tests. The loading, starting and lobby screens are
 * coloured rectangles. The fullscreen map has its grid, the player, two markers and the circle.
 * The minimap is cut from the same field colours that MapImage and PaletteImage draw for building
 * the map data. All field colours come from one seeded table, so map data built from MapImage
 * agrees with minimap frames drawn later in the same run. Each public drawing method returns a new
 * Bitmap that the caller owns.
 */
using System;
using System.Drawing;
using PUBGSensor.MapLocation;

namespace PUBGSensor.Tests
{
    /// <summary>
    /// Test frames drawn the way the game's screens look.
    /// </summary>
    public static class Frames
    {
        /// <summary>
        /// The minimap square spans x 1600 to 1857 and y 780 to 1037, so it and its 3-pixel frame
        /// fit inside a 1920x1080 frame.
        /// </summary>
        public const int MinimapLeft = 1600, MinimapTop = 780, MinimapSide = 257;
        private static readonly Color GridLine = Color.FromArgb(170, 180, 130);
        /// <summary>
        /// Holds one palette index from 0 to 15 for each map field, indexed [x, y].
        /// </summary>
        private static readonly int[,] Fields = new int[PUBGMap.fields, PUBGMap.fields];

        static Frames()
        {
            // The fixed seed gives the same field table on every run, so the expected map colours
            // stay the same from run to run.
            var random = new Random(1);
            for (var x = 0; x < PUBGMap.fields; x++)
                for (var y = 0; y < PUBGMap.fields; y++)
                    Fields[x, y] = random.Next(16);
        }

        public static Bitmap Plain(Color color, int w = 1920, int h = 1080)
        {
            var bitmap = new Bitmap(w, h);
            using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
            return bitmap;
        }

        /// <summary>
        /// Clears to the background, then lets the callback draw with the frame's width and height,
        /// so layouts can be given as fractions of the frame.
        /// </summary>
        private static Bitmap Draw(Color background, Action<Graphics, int, int> draw, int w = 1920, int h = 1080)
        {
            var bitmap = Plain(background, w, h);
            using (var g = Graphics.FromImage(bitmap)) draw(g, w, h);
            return bitmap;
        }

        private static void Fill(Graphics g, Color color, float x, float y, float w, float h)
        {
            using (var brush = new SolidBrush(color)) g.FillRectangle(brush, x, y, w, h);
        }

        public static Bitmap Loading()
        {
            // Draws one amber bar in the centre; at 1920x1080 it covers x 768 to 1152 and y 432 to
            // 540.
            return Draw(Color.Black, (g, w, h) => Fill(g, Color.FromArgb(230, 180, 60), w * 0.4f, h * 0.4f, w * 0.2f, h * 0.1f));
        }

        public static Bitmap Starting()
        {
            return Draw(Color.FromArgb(30, 30, 30), (g, w, h) => Fill(g, Color.FromArgb(200, 255, 240), w * 0.35f, h * 0.6f, w * 0.3f, h * 0.1f));
        }

        public static Bitmap Lobby(int width = 1920, int height = 1080)
        {
            // All three bars are fractions of the frame, so Lobby(2560, 1440) draws the same
            // layout scaled up.
            return Draw(Color.FromArgb(40, 40, 40), (g, w, h) =>
            {
                Fill(g, Color.FromArgb(255, 120, 0), w * 0.02f, h * 0.02f, w * 0.1f, h * 0.05f);
                Fill(g, Color.FromArgb(255, 180, 0), w * 0.82f, h * 0.12f, w * 0.1f, h * 0.05f);
                Fill(g, Color.FromArgb(180, 180, 180), w * 0.82f, h * 0.02f, w * 0.1f, h * 0.05f);
            }, width, height);
        }

        /// <summary>
        /// The fullscreen map, 1080 pixels square at x 420, with its grid, the player, a yellow and a
        /// red marker and the white circle; positions and the radius are fractions of the map.
        /// </summary>
        public static Bitmap FullMap(PointF player, PointF marker, PointF redMarker, PointF circle, float radius)
        {
            return Draw(Color.FromArgb(20, 20, 20), (g, w, h) =>
            {
                // The map is 1080 pixels square at x 420, centred across 1920. Since 135 is 1080 /
                // 8, k from 1 to 7 draws the seven inner lines of an 8 by 8 grid.
                Fill(g, Color.FromArgb(60, 90, 50), 420, 0, 1080, 1080);
                for (var k = 1; k < 8; k++)
                {
                    Fill(g, GridLine, 420 + 135 * k, 0, 2, 1080);
                    Fill(g, GridLine, 420, 135 * k, 1080, 2);
                }
                using (var pen = new Pen(Color.White, 2))
                    g.DrawEllipse(pen, 420 + (circle.X - radius) * 1080, (circle.Y - radius) * 1080, radius * 2160, radius * 2160);
                using (var brush = new SolidBrush(Color.FromArgb(230, 230, 220)))
                    g.FillEllipse(brush, 420 + player.X * 1080 - 13, player.Y * 1080 - 13, 26, 26);
                // Each marker is 16 by 23 pixels, centred on its point horizontally and ending 2
                // pixels above it.
                Fill(g, Color.FromArgb(240, 208, 0), 420 + marker.X * 1080 - 8, marker.Y * 1080 - 25, 16, 23);
                Fill(g, Color.FromArgb(255, 0, 12), 420 + redMarker.X * 1080 - 8, redMarker.Y * 1080 - 25, 16, 23);
            });
        }

        private static Color PaletteColor(int i)
        {
            // Bits of i pick the channels: i % 4 sets red to 60, 100, 140 or 180, bit 2 sets green
            // to 70 or 150, and bit 3 sets blue to 50 or 130, so all 16 colours differ; for
            // example i = 13 gives (100, 150, 130).
            return Color.FromArgb(60 + 40 * (i % 4), 70 + 80 * (i / 4 % 2), 50 + 80 * (i / 8));
        }

        public static Color FieldColor(int x, int y)
        {
            // x and y must lie in 0 to PUBGMap.fields - 1, or the array access throws.
            return PaletteColor(Fields[x, y]);
        }

        /// <summary>
        /// The whole map: every field one flat colour.
        /// </summary>
        public static Bitmap MapImage()
        {
            return Draw(Color.Black, (g, w, h) =>
            {
                for (var x = 0; x < PUBGMap.fields; x++)
                    for (var y = 0; y < PUBGMap.fields; y++)
                    {
                        // Edges are rounded from the exact field width, and each size is the next
                        // edge minus this one. This way neighbouring fields meet without gaps or
                        // overlaps even when mapGridW is not a whole number.
                        var left = (int) Math.Round(x * PUBGMap.mapGridW);
                        var top = (int) Math.Round(y * PUBGMap.mapGridW);
                        Fill(g, FieldColor(x, y), left, top, (int) Math.Round((x + 1) * PUBGMap.mapGridW) - left,
                            (int) Math.Round((y + 1) * PUBGMap.mapGridW) - top);
                    }
            }, PUBGMap.mapSize, PUBGMap.mapSize);
        }

        public static Bitmap PaletteImage()
        {
            // A 16 by 1 strip whose pixel i is palette colour i, in index order.
            var bitmap = new Bitmap(16, 1);
            for (var i = 0; i < 16; i++) bitmap.SetPixel(i, 0, PaletteColor(i));
            return bitmap;
        }

        /// <summary>
        /// A frame whose minimap, in a dark frame at the bottom right on a brighter scene, shows four
        /// fields of the map across around the centre (in map units), with brighter grid lines at the
        /// field edges; the blue circle bar and the white jump display on request.
        /// </summary>
        public static Bitmap Minimap(PointF center, bool circleBar = false, bool jumping = false)
        {
            // A brighter scene with a black 3-pixel frame around the minimap square.
            var bitmap = Draw(Color.FromArgb(105, 112, 98), (g, w, h) =>
                Fill(g, Color.Black, MinimapLeft - 3, MinimapTop - 3, MinimapSide + 6, MinimapSide + 6));
            // Gives map units per minimap pixel. One field spans 64 pixels, so the 257-pixel
            // minimap shows about four fields across.
            var scale = PUBGMap.mapGridW / 64;
            // Pixel i lies (i - 128) pixels from the centre pixel, since MinimapSide / 2 is 128 in
            // integer division. Its map coordinate is divided by the field width and floored to a
            // field index. A centre so near the map edge that a pixel falls below 0 or past the
            // last field gives an index FieldColor cannot take.
            Func<int, float, int> field = (i, c) => (int) Math.Floor((c + (i - MinimapSide / 2) * scale) / PUBGMap.mapGridW);
            for (var i = 0; i < MinimapSide; i++)
                for (var j = 0; j < MinimapSide; j++)
                {
                    int x = field(i, center.X), y = field(j, center.Y);
                    // A pixel is drawn as a grid line when its field differs from the field of the
                    // pixel left of it or above it, so each field's first column and first row
                    // turn light grey.
                    var line = x != field(i - 1, center.X) || y != field(j - 1, center.Y);
                    bitmap.SetPixel(MinimapLeft + i, MinimapTop + j, line ? Color.FromArgb(230, 230, 230) : FieldColor(x, y));
                }
            using (var g = Graphics.FromImage(bitmap))
            {
                // The blue bar sits 30 pixels above the minimap; the jump display is a white 20 by
                // 10 block at the bottom left.
                if (circleBar) Fill(g, Color.FromArgb(0, 100, 220), MinimapLeft, MinimapTop - 30, 50, 10);
                if (jumping) Fill(g, Color.White, 50, 1040, 20, 10);
            }
            return bitmap;
        }
    }
}
