/*
 * Holds a candidate map point together with its accumulated error total.
 */
using System.Drawing;

namespace PUBGSensor.PUBG.Ingame.Analysis.MapLocation
{
    public class PossibleTempResult
    {
        public Point Point
        {
            get; set;
        }

        public long OverallErrors = 0;
    }
}
