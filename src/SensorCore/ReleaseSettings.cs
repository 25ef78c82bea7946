/*
 * Fixed release flags: full debug mode off, sensor version 1.
 */
namespace SensorCore
{
    public static class ReleaseSettings
    {
        public static readonly bool FullDebugMode = false;
        public static readonly int SensorVersion = 1;
    }
}
