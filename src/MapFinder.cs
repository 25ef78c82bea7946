using System.Drawing;
using SensorShared.Analyzer;

namespace PUBGSensor
{
    /** Makes sure that there is a map open - quick check not thorough **/
    public class MapFinder
    {
        public const int Border = 4;

        public Rectangle FindMapPosition(BitmapAnalyzer analyzer, SimpleShapeAnalyzer shapeAnalyzer)
        {
            var startX = analyzer.Width*2/3;
            var startY = analyzer.Height*2/3;
            var width = analyzer.Width - Border;
            var height = analyzer.Height - Border;
            return shapeAnalyzer.FindQuadratOfBrightnessIncrease(startX, startY, width, height);
        }
    }
}
