namespace SensorShared
{
    public static class SensorMath
    {
        /// <summary>
        /// Remainder in [0, mod), also for negative values; e.g. -3 mod 10 gives 7.
        /// </summary>
        public static float ModWithNegative(float value, float mod)
        {
            var result = value % mod;
            return result < 0 ? result + mod : result;
        }
    }
}
