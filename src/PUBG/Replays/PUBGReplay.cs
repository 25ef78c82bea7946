/*
 * Holds recorded frames, each carrying its state as a JSON string under live.temp, and builds a
 * compact replay in which each frame lists only the keys that changed since the previous one.
 * Output and validity checks both start at the first frame where the state is Ingame and the
 * player is on the plane at coordinates above 0.01.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SensorCore;

namespace PUBGSensor.PUBG.Replays
{
    public class PUBGReplay
    {
        private readonly List<JObject> _sentFrames = new List<JObject>();

        /// <summary>
        /// Replaces all frames with the items of the top-level frames array; each item must be a
        /// JSON object, or the cast throws.
        /// </summary>
        public void LoafFromFile(string content)
        {
            var json = JObject.Parse(content);
            _sentFrames.Clear();
            foreach (var frame in (JArray)json["frames"])
            {
                _sentFrames.Add((JObject)frame);
            }
        }

        public void AddFrame(JObject job)
        {
            _sentFrames.Add(job);
        }

        public JObject ToCompressedJson()
        {
            var resultJson = new JObject();
            var frames = new JArray();
            var lastFrame = new Dictionary<string, string>();

            // Frames before the first in-plane frame are dropped, and the result is null when no
            // such frame exists.
            int idx = GetFirstInPlaneIdx();
            if (idx == -1) return null;

            for (var i = idx; i < _sentFrames.Count; ++i)
            {
                var frame = JObject.Parse((string)_sentFrames[i]["live"]["temp"]);
                JObject newFrame = new JObject();

                // Encodes a delta against the previous frame's values, compared as JSON text: a
                // removed key is written as null, a changed key carries its new value, and
                // unchanged keys are left out. For example {a:1,b:2} followed by {a:1,c:3} gives
                // {b:null,c:3}, and the first output frame is complete because lastFrame starts
                // empty.
                foreach (var pair in lastFrame)
                {
                    if (frame[pair.Key] == null)
                    {
                        newFrame[pair.Key] = null;
                    } else if (frame[pair.Key].ToString() != lastFrame[pair.Key])
                    {
                        newFrame[pair.Key] = frame[pair.Key];
                    }
                }

                foreach (var pair in frame)
                {
                    if (!lastFrame.ContainsKey(pair.Key))
                    {
                        newFrame[pair.Key] = frame[pair.Key];
                    }
                }

                lastFrame.Clear();
                foreach (var pair in frame)
                {
                    lastFrame[pair.Key] = pair.Value.ToString();
                }

                frames.Add(newFrame);
            }

            resultJson["frames"] = frames;

            return resultJson;
        }

        int GetFirstInPlaneIdx()
        {
            for (var i = 0; i < _sentFrames.Count; ++i)
            {
                var frame = JObject.Parse((string)_sentFrames[i]["live"]["temp"]);
                if (frame["player"] != null)
                {
                    var player = frame["player"];
                    if ((string)frame["state"] == "Ingame" &&
                        (float)player["x"] > 0.01f &&
                        (float)player["y"] > 0.01f &&
                        (string)player["move"] == "plane")
                    {
                        return i;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Valid when the Ingame time values from the first in-plane frame onward span at least
        /// 120; for example a first time of 15 and a largest time of 140 give 125. firstTime comes
        /// from the first qualifying frame, while lastTime is the largest time seen rather than the
        /// last one.
        /// </summary>
        public bool IsValidReplay()
        {
            int firstIdx = GetFirstInPlaneIdx();
            if (firstIdx == -1) return false;

            float firstTime = -100;
            float lastTime = 0;

            for (var i = firstIdx; i < _sentFrames.Count; ++i)
            {
                var frame = JObject.Parse((string)_sentFrames[i]["live"]["temp"]);
                if (frame["player"] != null)
                {
                    if ((string)frame["state"] == "Ingame")
                    {
                        if (firstTime < 0)
                        {
                            firstTime = (float)frame["time"];
                        }
                        if ((float)frame["time"] > lastTime)
                        {
                            lastTime = (float)frame["time"];
                        }
                    }
                }
            }

            return (lastTime - firstTime) >= 120;
        }
    }
}
