/*
 * Pixel filters for the frame scans. SimpleColorTester checks each RGB channel against a range,
 * and the HSV tester checks saturation and brightness. The hue tester adds a hue range on top of
 * those. Each Test receives an HsvColor with both forms already worked out.
 */
namespace SensorShared.Analyzer
{
    /// <summary>
    /// Tells whether a pixel has the colour looked for; all bounds are inclusive.
    /// </summary>
    public abstract class ColorTester
    {
        public abstract bool Test(HsvColor color);
    }

    public class SimpleColorTester : ColorTester
    {
        private readonly int _rMin, _rMax, _gMin, _gMax, _bMin, _bMax;

        public SimpleColorTester(int rMin, int rMax, int gMin, int gMax, int bMin, int bMax)
        {
            _rMin = rMin;
            _rMax = rMax;
            _gMin = gMin;
            _gMax = gMax;
            _bMin = bMin;
            _bMax = bMax;
        }

        public override bool Test(HsvColor color)
        {
            // Example: (0, 255, 0, 255, 200, 255) accepts any pixel whose blue is at least 200.
            return color.R >= _rMin && color.R <= _rMax && color.G >= _gMin && color.G <= _gMax &&
                   color.B >= _bMin && color.B <= _bMax;
        }
    }

    public class SimpleSatAndBrigthnessColorTesterHSV : ColorTester
    {
        private readonly float _satMin, _satMax, _valMin, _valMax;

        public SimpleSatAndBrigthnessColorTesterHSV(float satMin, float satMax, float valMin, float valMax)
        {
            _satMin = satMin;
            _satMax = satMax;
            _valMin = valMin;
            _valMax = valMax;
        }

        public override bool Test(HsvColor color)
        {
            // Saturation and brightness are on a 0 to 1 scale, so these bounds are too.
            return color.Saturation >= _satMin && color.Saturation <= _satMax &&
                   color.Brightness >= _valMin && color.Brightness <= _valMax;
        }
    }

    /// <summary>
    /// A negative hueMin also takes the hues above 360 + hueMin, so -3 to 5 is red.
    /// </summary>
    public class SaturationAndHueColorTesterHSV : SimpleSatAndBrigthnessColorTesterHSV
    {
        private readonly float _hueMin, _hueMax;

        public SaturationAndHueColorTesterHSV(float hueMin, float hueMax, float satMin, float satMax, float valMin,
            float valMax) : base(satMin, satMax, valMin, valMax)
        {
            _hueMin = hueMin;
            _hueMax = hueMax;
        }

        public override bool Test(HsvColor color)
        {
            // && binds tighter than ||, so a hue passes when it is in range or at least 360 +
            // hueMin. With -3 to 5, hue 358 passes (358 >= 357) but 10 fails. Saturation and
            // brightness are checked only when the hue fits.
            var hueFits = color.Hue >= _hueMin && color.Hue <= _hueMax || color.Hue >= 360 + _hueMin;
            return hueFits && base.Test(color);
        }
    }
}
