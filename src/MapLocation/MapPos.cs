/*
 * Holds a list of candidate positions, empty when constructed.
 */
using System.Collections.Generic;

namespace PUBGSensor.MapLocation
{
    public class MapPos
    {
        public List<PossiblePos> PossiblePos = new List<PossiblePos>();
    }
}
