using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace SensorShared.Analyzer
{
    /// <summary>
    /// Fast pixel access to a frame: Begin copies the pixels out, End writes changes back. Areas are
    /// clipped to the frame and their ends are inclusive.
    /// </summary>
    public class BitmapAnalyzer
    {
        private Bitmap _bitmap;
        private int[] _pixels = new int[0];
        private int _bitmapWidth;
        private int _bitmapHeight;
        private float _scale = 1;
        private bool _changed;

        public int Width { get; private set; }
        public int Height { get; private set; }

        public void Begin(Bitmap bitmap)
        {
            _bitmap = bitmap;
            _bitmapWidth = Width = bitmap.Width;
            _bitmapHeight = Height = bitmap.Height;
            _scale = 1;
            _changed = false;
            if (_pixels.Length != Width * Height)
            {
                _pixels = new int[Width * Height];
            }
            var data = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.ReadOnly,
                PixelFormat.Format32bppArgb);
            Marshal.Copy(data.Scan0, _pixels, 0, _pixels.Length);
            bitmap.UnlockBits(data);
        }

        public void End()
        {
            if (!_changed)
            {
                return;
            }
            var data = _bitmap.LockBits(new Rectangle(0, 0, _bitmapWidth, _bitmapHeight), ImageLockMode.WriteOnly,
                PixelFormat.Format32bppArgb);
            Marshal.Copy(_pixels, 0, data.Scan0, _pixels.Length);
            _bitmap.UnlockBits(data);
            _changed = false;
        }

        /// <summary>
        /// A frame taller than 1080 rows is read scaled down to 1080 rows, so the fixed pixel counts
        /// of the screen tests hold on any screen size.
        /// </summary>
        public void AdaptToScaledImage()
        {
            if (_bitmapHeight > 1080)
            {
                _scale = _bitmapHeight / 1080f;
                Width = (int) (_bitmapWidth / _scale);
                Height = 1080;
            }
        }

        private int Index(int x, int y)
        {
            var bx = Math.Min(Math.Max((int) (x * _scale), 0), _bitmapWidth - 1);
            var by = Math.Min(Math.Max((int) (y * _scale), 0), _bitmapHeight - 1);
            return bx + by * _bitmapWidth;
        }

        public Color GetColor_(int x, int y)
        {
            return Color.FromArgb(_pixels[Index(x, y)]);
        }

        public HsvColor GetFullColor(int x, int y)
        {
            var argb = _pixels[Index(x, y)];
            return new HsvColor((argb >> 16) & 255, (argb >> 8) & 255, argb & 255);
        }

        public void SetColor(int x, int y, Color color)
        {
            _pixels[Index(x, y)] = color.ToArgb();
            _changed = true;
        }

        /// <summary>
        /// Average green of the w x h block from (x, y), or 0 when the block lies outside the frame.
        /// </summary>
        public byte GetAverageGreen(int x, int y, int w, int h)
        {
            var sum = 0;
            var count = 0;
            for (var px = Math.Max(x, 0); px < Math.Min(x + w, Width); ++px)
            {
                for (var py = Math.Max(y, 0); py < Math.Min(y + h, Height); ++py)
                {
                    sum += (_pixels[Index(px, py)] >> 8) & 255;
                    count++;
                }
            }
            return (byte) (count == 0 ? 0 : sum / count);
        }

        /// <summary>
        /// R + G + B.
        /// </summary>
        public int GetCombinedColor(int x, int y)
        {
            var c = GetFullColor(x, y);
            return c.R + c.G + c.B;
        }

        /// <summary>
        /// The largest channel minus the smallest.
        /// </summary>
        public int GetGreyNessDifference(int x, int y)
        {
            var c = GetFullColor(x, y);
            return Math.Max(c.R, Math.Max(c.G, c.B)) - Math.Min(c.R, Math.Min(c.G, c.B));
        }

        /// <summary>
        /// True when at least count pixels of the area pass the tester.
        /// </summary>
        public bool CountColor(int x1, int x2, int y1, int y2, ColorTester tester, int count)
        {
            var found = 0;
            for (var y = Math.Max(y1, 0); y <= Math.Min(y2, Height - 1); ++y)
            {
                for (var x = Math.Max(x1, 0); x <= Math.Min(x2, Width - 1); ++x)
                {
                    if (tester.Test(GetFullColor(x, y)) && ++found >= count)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// True when every pixel of the area passes the tester.
        /// </summary>
        public bool AllColorsFit(int left, int top, int right, int bottom, ColorTester tester)
        {
            for (var y = Math.Max(top, 0); y <= Math.Min(bottom, Height - 1); ++y)
            {
                for (var x = Math.Max(left, 0); x <= Math.Min(right, Width - 1); ++x)
                {
                    if (!tester.Test(GetFullColor(x, y)))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Draws the outline of the rectangle, thickness pixels wide inwards.
        /// </summary>
        public void DrawRectangle(Rectangle rect, Color color, int thickness)
        {
            for (var x = Math.Max(rect.Left, 0); x < Math.Min(rect.Right, Width); ++x)
            {
                for (var y = Math.Max(rect.Top, 0); y < Math.Min(rect.Bottom, Height); ++y)
                {
                    if (x < rect.Left + thickness || x >= rect.Right - thickness || y < rect.Top + thickness ||
                        y >= rect.Bottom - thickness)
                    {
                        SetColor(x, y, color);
                    }
                }
            }
        }
    }
}
