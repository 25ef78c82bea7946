/*
 * Scores candidate map positions by how well they agree across a grid of search cells. Init sizes
 * the grid, callers fill Results, and FindBestPositions then compares every ordered pair of
 * distinct non-null cells. A candidate in one cell gains a point for each other cell that holds a
 * candidate whose field offset matches the offset between the two cells. Scores build up on the
 * candidates themselves. The method returns copies, tagged with their own cell coordinates, of the
 * candidates within one point of the best score.
 */
using System.Collections.Generic;

namespace PUBGSensor.MapLocation
{
    public class CombinedSearchResult
    {
        /// <summary>
        /// Indexed [column, row] over W by H; null cells are skipped.
        /// </summary>
        public SingleSearchResult[,] Results;
        public int W;
        public int H;

        public List<PossiblePos> FindBestPositions()
        {
            var max = 0;
            var found = new Dictionary<PossiblePos, PossiblePos>();
            for (var i = 0; i < W; i++)
            {
                for (var j = 0; j < H; j++)
                {
                    for (var i2 = 0; i2 < W; i2++)
                    {
                        for (var j2 = 0; j2 < H; j2++)
                        {
                            if (i != i2 || j != j2)
                            {
                                if (Results[i, j] != null && Results[i2, j2] != null)
                                {
                                    List<PossiblePos> l1 = Results[i, j].PossiblePoses;
                                    List<PossiblePos> l2 = Results[i2, j2].PossiblePoses;
                                    foreach (PossiblePos possiblePos1 in l1)
                                    {
                                        foreach (PossiblePos possiblePos2 in l2)
                                        {
                                            // Example: field (12,7) in cell (3,2) matches field
                                            // (10,6) in cell (1,1), since 12-10 = 3-1 and 7-6 =
                                            // 2-1.
                                            if (possiblePos1.FieldX - possiblePos2.FieldX == i - i2 &&
                                                possiblePos1.FieldY - possiblePos2.FieldY == j - j2)
                                            {
                                                // IncGood flags the other cell in a 10 by 10 array,
                                                // so W and H must not exceed 10, and repeat matches
                                                // from one cell add nothing.
                                                possiblePos1.IncGood(i2, j2);
                                                if (possiblePos1.goodness > max)
                                                    max = possiblePos1.goodness;
                                                // One copy per candidate, replaced at each match,
                                                // so it holds the candidate's final score.
                                                found[possiblePos1] = new PossiblePos()
                                                {
                                                    FieldX = i,
                                                    FieldY = j,
                                                    goodness = possiblePos1.goodness,
                                                    X = possiblePos1.X,
                                                    Y = possiblePos1.Y
                                                };
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var list = new List<PossiblePos>();
            foreach (PossiblePos possiblePos in found.Values)
            {
                // Keeps scores of max and max minus one, so with max 3, scores 3 and 2 survive; no
                // matches give an empty list.
                if (possiblePos.goodness >= max - 1)
                    list.Add(possiblePos);
            }
            list.Sort((p1, p2) => p2.goodness - p1.goodness);

            return list;
        }

        /// <summary>
        /// Replaces any grid with an all-null one; call it before filling Results.
        /// </summary>
        public void Init(int i, int i1)
        {
            W = i;
            H = i1;
            Results = new SingleSearchResult[i, i1];
        }
    }
}
