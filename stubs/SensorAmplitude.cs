// Stand-in for the Amplitude analytics service: each event is logged instead of being sent.
using SensorCore;

namespace PUBGSensor.Amplitude
{
    public static class SensorAmplitude
    {
        public static void MatchStart()
        {
            Logging.Info("Amplitude event: MatchStart");
        }

        public static void MatchEnded()
        {
            Logging.Info("Amplitude event: MatchEnded");
        }

        public static void PlaneJump()
        {
            Logging.Info("Amplitude event: PlaneJump");
        }
    }
}
