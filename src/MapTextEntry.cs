/*
 * Represents one recognized grid label: scored candidate letters and digits, the reading under
 * test, and a Best copy of it.
 */
using System;
using System.Collections.Generic;

namespace PUBGSensor
{
    public class MapTextEntry
    {
        public float Quality;
        public float BestQuality = 0;
        public string Text = "";
        public char PosChar = ' ';
        public int PosNumber = -1;
        public char BestPosChar = ' ';
        public int BestPosNumber = -1;
        public float Confidence;
        public int Coord = -1;
        public int BestCoord = -1;
        public Dictionary<char, float> Letters;
        public Dictionary<char, float> Numbers;

        /// <summary>
        /// Invokes the action at most once, with the highest-scoring letter and digit; ties keep
        /// the first enumerated. It does nothing if either dictionary is null or either top score
        /// is 0.6 or below. Confidence is their mean, e.g. 0.8 and 0.9 give 0.85.
        /// </summary>
        public void ActivateAllCombinations(Action action)
        {
            if (Letters != null && Numbers != null)
            {
                float cl = 0;
                char charL = ' ';
                foreach (var alphabet in Letters)
                {
                    if (alphabet.Value > cl)
                    {
                        cl = alphabet.Value;
                        charL = alphabet.Key;
                    }
                }
                float cln = 0;
                char charN = '0';
                foreach (var alphabet in Numbers)
                {
                    if (alphabet.Value > cln)
                    {
                        cln = alphabet.Value;
                        charN = alphabet.Key;
                    }
                }
                if (cln > 0.6 && cl > 0.6)
                {
                    Confidence = (cln + cl)*0.5f;
                    PosChar = charL;
                    PosNumber = (int) char.GetNumericValue(charN);
                    action.Invoke();
                }
            }
        }

        /// <summary>
        /// Snapshots the reading under test into the Best fields; Confidence and Text are not
        /// copied.
        /// </summary>
        public void StoreBest()
        {
            BestPosChar = PosChar;
            BestPosNumber = PosNumber;
            BestQuality = Quality;
            BestCoord = Coord;
        }
    }
}
