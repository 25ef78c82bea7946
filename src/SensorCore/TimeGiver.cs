using System;

namespace SensorCore
{
    public static class TimeGiver
    {
        /// <summary>
        /// The recorded game's clock; while it is null the real clock is used.
        /// </summary>
        public static DateTime? FakeNow;

        public static DateTime GetNow
        {
            get { return FakeNow ?? DateTime.Now; }
        }
    }
}
