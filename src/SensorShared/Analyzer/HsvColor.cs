/*
 * Derives the HSV form of a pixel from its RGB channels, so testers can read both. The strongest
 * channel picks a 120 degree sector, and the other two shift the hue within it.
 */
using System;

namespace SensorShared.Analyzer
{
    /// <summary>
    /// A pixel as R, G, B (0-255) and as hue (degrees, 0-360), saturation and brightness (HSV value,
    /// 0-1).
    /// </summary>
    public struct HsvColor
    {
        public int R;
        public int G;
        public int B;
        public float Hue;
        public float Saturation;
        public float Brightness;

        public HsvColor(int r, int g, int b)
        {
            R = r;
            G = g;
            B = b;
            int max = Math.Max(r, Math.Max(g, b));
            int min = Math.Min(r, Math.Min(g, b));
            float delta = max - min;
            Brightness = max / 255f;
            // Black gives saturation 0 instead of a division by zero.
            Saturation = max == 0 ? 0 : delta / max;
            // Greys have equal channels, so their hue is set to 0.
            if (delta == 0)
            {
                Hue = 0;
            }
            else if (max == r)
            {
                Hue = 60 * ((g - b) / delta);
            }
            else if (max == g)
            {
                Hue = 60 * ((b - r) / delta) + 120;
            }
            else
            {
                Hue = 60 * ((r - g) / delta) + 240;
            }
            // Example: (255, 0, 51) gives 60 * (-51 / 255) = -12, which becomes 348.
            if (Hue < 0)
            {
                Hue += 360;
            }
        }
    }
}
