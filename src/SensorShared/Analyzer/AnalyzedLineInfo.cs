namespace SensorShared.Analyzer
{
    /// <summary>
    /// A line found on a frame; CorrectCount is left to the caller to count with.
    /// </summary>
    public class AnalyzedLineInfo
    {
        public float X;
        public float Y;
        public int CorrectCount;
    }
}
