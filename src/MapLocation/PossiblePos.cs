/*
 * A candidate position with a score; IncGood raises goodness once per distinct supporting grid
 * cell, recorded in a fixed 10 by 10 flag array.
 */
namespace PUBGSensor.MapLocation
{
    public class PossiblePos
    {
        public int FieldX { get; set; }
        public int FieldY { get; set; }
        public bool[,] goodNessPos = new bool[10, 10];
        public int X;
        public int goodness;
        public int Y;

        internal void IncGood(int x2, int y2)
        {
            if (goodNessPos[x2, y2] == false)
            {
                goodness++;
                goodNessPos[x2, y2] = true;
            }
        }
    }
}
