/*
 * Carries a marker's numeric id and its position in map coordinates.
 */
using System.Drawing;

namespace PUBGSensor.PUBG.Ingame.Analysis.dto
{
    public class MarkerInfo
    {
        public int Id;
        public PointF Position;
    }
}
