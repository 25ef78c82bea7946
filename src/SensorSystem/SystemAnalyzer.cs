namespace SensorSystem
{
    public enum ScreenAnalysationMethod
    {
        PerfectCapture,
        NoWindow,
        PlaneOnly,
        OcrAnalysis,
        NotCapturing
    }

    public static class SystemAnalyzer
    {
        /// <summary>
        /// How the screen is captured at the moment; set by the host.
        /// </summary>
        public static ScreenAnalysationMethod Method = ScreenAnalysationMethod.NotCapturing;
    }
}
