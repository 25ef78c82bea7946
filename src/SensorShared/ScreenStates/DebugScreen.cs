using System.Drawing;
using SensorShared.Analyzer;

namespace SensorShared.ScreenStates
{
    /// <summary>
    /// The debug image that shape and circle debug drawings go to; only drawn on while a debug
    /// switch is on.
    /// </summary>
    public static class DebugScreen
    {
        public static readonly Bitmap Image = new Bitmap(1920, 1080);
        public static readonly SimpleShapeAnalyzer DebugAnalyzer = CreateAnalyzer();

        private static SimpleShapeAnalyzer CreateAnalyzer()
        {
            var analyzer = new BitmapAnalyzer();
            analyzer.Begin(Image);
            return new SimpleShapeAnalyzer(analyzer);
        }

        /// <summary>
        /// Writes the analyzer's drawings to the image and returns a Graphics on it.
        /// </summary>
        public static Graphics StartDebugGraphics()
        {
            DebugAnalyzer.Analyzer.End();
            return Graphics.FromImage(Image);
        }

        /// <summary>
        /// Ends the Graphics drawing and lets the analyzer draw on the image again.
        /// </summary>
        public static void StopDebugGraphics(Graphics graphics)
        {
            graphics.Dispose();
            DebugAnalyzer.Analyzer.Begin(Image);
        }
    }
}
