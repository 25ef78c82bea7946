using System.Drawing;

namespace PUBGSensor
{
    /// <summary>
    /// Screen areas of a map grid label.
    /// </summary>
    public class MapTextLocation
    {
        public Rectangle Letter;
        public Rectangle Number;
        /// <summary>
        ///     Rect with both letter and number
        /// </summary>
        public Rectangle FullRect;
    }
}
