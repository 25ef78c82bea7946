/*
 * Holds the recognized grid-label entries, split into lists for each axis.
 */
using System.Collections.Generic;

namespace PUBGSensor
{
    public class MapTextContainer
    {
        public List<MapTextEntry> XEntries = new List<MapTextEntry>();
        public List<MapTextEntry> YEntries = new List<MapTextEntry>();
    }
}
