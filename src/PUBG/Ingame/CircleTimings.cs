/*
 * Converts elapsed match time into circle phase information using two fixed tables: phase i first
 * waits _circleStartTimes[i] and then shrinks for _circleShrinkTimes[i]. The lookups step through
 * these pairs in order, subtracting each stage from the time as they go. The tables add up to 1140
 * of waiting plus 850 of shrinking, 1990 in all, and past that the lookups return -1.
 */
namespace PUBGSensor.PUBG.Ingame
{
    public class CircleTimings
    {
        public static int[] _circleStartTimes = new int[]
        {
            300,
            200,
            150,
            120,
            120,
            90,
            100,
            60,
        };

        public static int[] _circleShrinkTimes = new int[]
        {
            300,
            140,
            90,
            60,
            40,
            80,
            80,
            60,
        };

        /// <summary>
        /// Returns the time left in the current wait or shrink stage; for example 350 minus 300
        /// leaves 50 inside the 300 shrink, so the result is 250, and inputs under 10 give -1.
        /// </summary>
        public static int GetCircleDisplayTime(int circleStartTime)
        {
            if (circleStartTime < 10)
            {
                return -1;
            }

            for (int i = 0; i < _circleStartTimes.Length; ++i)
            {
                if (circleStartTime < _circleStartTimes[i])
                {
                    return _circleStartTimes[i] - circleStartTime;
                }
                circleStartTime -= _circleStartTimes[i];
                if (circleStartTime < _circleShrinkTimes[i])
                {
                    return _circleShrinkTimes[i] - circleStartTime;
                }
                circleStartTime -= _circleShrinkTimes[i];
            }

            return -1;
        }

        /// <summary>
        /// Same walk, but it returns the 1-based phase; for example 650 - 300 - 300 = 50 &lt; 200
        /// gives phase 2.
        /// </summary>
        public static int GetWhiteCircleSpawnNumber(int timeSinceCircleStart)
        {
            if (timeSinceCircleStart == 0) return -1;

            for (int i = 0; i < _circleStartTimes.Length; ++i)
            {
                if (timeSinceCircleStart < _circleStartTimes[i])
                {
                    return i + 1;
                }
                timeSinceCircleStart -= _circleStartTimes[i];
                if (timeSinceCircleStart < _circleShrinkTimes[i])
                {
                    return i + 1;
                }
                timeSinceCircleStart -= _circleShrinkTimes[i];
            }

            return -1;
        }

        public static int GetCircleSize(int circleIdx)
        {
            switch (circleIdx)
            {
                case -1:
                    return 1480;
                case 0:
                    return 1480;
                case 1:
                    return 1480;
                case 2:
                    return 960;
                case 3:
                    return 480;
                case 4:
                    return 240;
                case 5:
                    return 120;
                case 6:
                    return 60;
                case 7:
                    return 30;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Sum of the first phase wait/shrink pairs; for example phase 2 gives 600 + 340 = 940, and
        /// a phase above 8 throws IndexOutOfRangeException.
        /// </summary>
        public static double GetStartTimeForPhase(int phase)
        {
            int time = 0;
            for (int i = 0; i < phase; ++i)
            {
                time += _circleShrinkTimes[i] + _circleStartTimes[i];
            }
            return time;
        }
    }
}
