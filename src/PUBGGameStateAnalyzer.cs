/*
 * Classifies a screenshot into a coarse game state by testing colors in fixed screen regions sized
 * relative to the frame. Checks run in priority order. A near-black strip in the lower middle
 * leads to LoadingStart if the center holds enough matching pixels, or to FullBlack if nearly the
 * whole frame is black. Otherwise the checks try Starting, then Lobby, and return Unknown when
 * nothing matches. A black strip that fits neither loading test falls through to the later checks.
 */
using SensorShared.Analyzer;

namespace PUBGSensor
{
    public class PUBGGameStateAnalyzer
    {
        public PUBGGameState anaylzeGameState(BitmapAnalyzer analyzer, SimpleShapeAnalyzer shapeAnalyzer)
        {
            if (IsVeryBlackScreenLikeStartOrEndScreen(analyzer))
            {
                if (IsPlayerUknownExisting(analyzer))
                    return PUBGGameState.LoadingStart;
                if (isFullBlack(analyzer))
                    return PUBGGameState.FullBlack;
            }

            if (IsMatchStarting(analyzer))
                return PUBGGameState.Starting;

            if (IsLobby(analyzer, shapeAnalyzer))
                return PUBGGameState.Lobby;

            return PUBGGameState.Unknown;
        }

        /// <summary>
        /// All three region tests must pass, and the first failure returns false without running
        /// the rest.
        /// </summary>
        private bool IsLobby(BitmapAnalyzer analyzer, SimpleShapeAnalyzer shapeAnalyzer)
        {
            var orangeTester = new SaturationAndHueColorTesterHSV(
                20, 35,
                0.7f, 1.0f,
                0.8f, 1.0f);

            // Tests the top-left fifth of the frame in both directions, with a pixel threshold of
            // 400.
            if (!analyzer.CountColor(0, (int)(analyzer.Width * 0.20f), 0, (int)(analyzer.Height * 0.20f), orangeTester, 400))
                return false;

            var button = new SaturationAndHueColorTesterHSV(
                30, 51,
                0.7f, 1.0f,
                0.8f, 1.0f);

            // Tests columns from 80% to 98% of the width and rows from 10% to 20% of the height,
            // with threshold 200.
            if (!analyzer.CountColor((int)(analyzer.Width * 0.8f), (int)(analyzer.Width * 0.98f), (int)(analyzer.Height * 0.1f), (int)(analyzer.Height * 0.2f), button, 200))
                return false;


            var grayColor = new SimpleColorTester(175, 185, 175, 185, 175, 185);

            // Covers the right fifth across the full top fifth, using a tester whose three bound
            // pairs are all 175 to 185.
            if (!analyzer.CountColor((int)(analyzer.Width * 0.8f), (int)(analyzer.Width * 1.0f), (int)(analyzer.Height * 0.0f), (int)(analyzer.Height * 0.2f), grayColor, 200))
                return false;

            return true;
        }

        private bool IsPlayerUknownExisting(BitmapAnalyzer analyzer)
        {
            var grayColor = new SimpleColorTester(200, 255, 100, 255,
                0, 200);

            if (analyzer.CountColor((int)(analyzer.Width * 0.3f), (int)(analyzer.Width * 0.7f), (int)(analyzer.Height * 0.3f), (int)(analyzer.Height * 0.7f), grayColor, 1000))
                return true;

            return false;
        }

        private bool IsVeryBlackScreenLikeStartOrEndScreen(BitmapAnalyzer analyzer)
        {
            // Left, Top, Right, Bottom.
            var blackColor = new SimpleColorTester(0, 1,
                0, 1,
                0, 1);

            if (analyzer.AllColorsFit((int)(analyzer.Width * 0.3f), (int)(analyzer.Height * 0.80f), (int)(analyzer.Width * 0.70f), (int)(analyzer.Height * 0.90f), blackColor))
                return true;

            return false;
        }

        private bool isFullBlack(BitmapAnalyzer analyzer)
        {
            var blackColor = new SimpleColorTester(0, 1,
                0, 1,
                0, 1);

            // Covers the frame minus a 5% margin on each side, so edge pixels do not affect the
            // verdict.
            if (analyzer.AllColorsFit((int)(analyzer.Width * 0.05f), (int)(analyzer.Height * 0.05f), (int)(analyzer.Width * 0.95f), (int)(analyzer.Height * 0.95f), blackColor))
                return true;

            return false;
        }

        private bool IsMatchStarting(BitmapAnalyzer analyzer)
        {
            var orangeTester = new SaturationAndHueColorTesterHSV(
                155, 190,
                0.13f, 1.0f,
                0.85f, 1.0f);

            // The threshold scales with frame width, so a 1920-pixel-wide frame needs a count of
            // 480.
            if (analyzer.CountColor((int)(analyzer.Width * 0.3f), (int)(analyzer.Width * 0.7f),
                (int)(analyzer.Height * 0.5f), analyzer.Height, orangeTester, analyzer.Width / 4))
                return true;

            return false;
        }
    }
}
