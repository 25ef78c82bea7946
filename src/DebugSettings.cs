namespace PUBGSensor
{
    /// <summary>
    /// Debug switches, all off by default; the recorded-game start turns on IsFakeGame and FakeMode.
    /// </summary>
    public static class DebugSettings
    {
        public static bool IsFakeGame;
        public static bool FakeMode;
        public static string CurrentFakeImageName = "";
        public static bool DisableBadCheck;
        public static bool ShapeDebug;
        public static bool FullDebugImage;
        public static bool MapCircleDetectionDebug;
        public static bool MapIndexColorDebug;
        public static string MapFileName = "";
        /// <summary>
        /// Resend time in seconds for tests; 0 keeps the defaults.
        /// </summary>
        public static double TestCaseResendTime;
        public static double TimeFactor = 1;

        public static float GetTimeDifInSec(int ms)
        {
            return ms / 1000f;
        }
    }
}
