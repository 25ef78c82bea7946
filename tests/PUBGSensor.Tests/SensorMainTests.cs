/*
 * Runs PUBGSensorMain end to end on drawn frames through Sensor.Start and Tick, with a TestServer
 * taking the posts that SensorNetwork sends. The tests check which screen states the frames become
 * and the fullscreen map report. They check the player position read from the minimap and when
 * live state is sent. They also cover the host callbacks, the circle test control, and the replay
 * written and uploaded at a match's end.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PUBGSensor.PUBG.Replays;
using SensorCore;
using Xunit;

namespace PUBGSensor.Tests
{
    public class SensorMainTests
    {
        private static Bitmap FullMap()
        {
            // Player at (0.3, 0.6), yellow marker at (0.7, 0.2) and red marker at (0.2, 0.85). The
            // circle is centred with radius 1480 / 5184, about 0.2855 of the map.
            return Frames.FullMap(new PointF(0.3f, 0.6f), new PointF(0.7f, 0.2f), new PointF(0.2f, 0.85f),
                new PointF(0.5f, 0.5f), 1480f / 5184);
        }

        private static JObject Temp(string live)
        {
            // A live post carries the report as a JSON string under live.temp, so it has to be
            // parsed twice.
            return JObject.Parse((string) JObject.Parse(live)["live"]["temp"]);
        }

        [Fact]
        public void ScreenStatesBecomeTheSimpleState()
        {
            var sensor = Sensor.Start();
            var states = new[]
            {
                Frames.Plain(Color.Black), Frames.Starting(), Frames.Lobby(), Frames.Plain(Color.Gray), Frames.Loading()
            }.Select(frame =>
            {
                sensor.Tick(frame);
                return sensor.IngameManager.GetStateString() + "/" + sensor.IngameManager.GetInternGameState();
            }).ToArray();
            // Each expected entry is the simple state, then the intern state. The plain grey frame
            // keeps the simple state Lobby while the intern state becomes Unknown.
            Assert.Equal(new[] {"GameStarted/FullBlack", "StartingSoon/Starting", "Lobby/Lobby", "Lobby/Unknown", "StartingSoon/LoadingStart"}, states);

            // A fresh sensor given a 2560x1440 lobby frame is expected to report Lobby as well.
            var large = Sensor.Start();
            large.Tick(Frames.Lobby(2560, 1440));
            Assert.Equal("Lobby", large.IngameManager.GetStateString());
        }

        [Fact]
        public void FullscreenMapReportsPlayerMarkersAndCircle()
        {
            using (var server = new TestServer())
            {
                var sensor = Sensor.Start();
                sensor.Tick(Frames.Loading());
                sensor.Tick(FullMap());
                // The first live post comes from the loading frame; the map report is the second.
                server.Next("live");
                var report = Temp(server.Next("live"));
                Assert.Equal("Ingame", (string) report["state"]);
                Assert.Equal(0.3, (double) report["player"]["x"], 2);
                Assert.Equal(0.6, (double) report["player"]["y"], 2);
                // The yellow marker is expected with id 0 and the red one with id 3.
                Assert.Equal(new[] {"0 0.70 0.20", "3 0.20 0.85"},
                    report["markers"].Select(m => string.Format(CultureInfo.InvariantCulture, "{0} {1:0.00} {2:0.00}", (int) m["id"], (double) m["x"], (double) m["y"])));
                Assert.Equal(0.5, (double) report["circle"]["x"], 2);
                Assert.Equal(0.5, (double) report["circle"]["y"], 2);
                // The drawn radius of about 0.2855 is expected within 0.01 either way.
                Assert.InRange((double) report["circle"]["r"], 0.2755, 0.2955);
            }
        }

        [Fact]
        public void MinimapLocatesThePlayerOnTheMapDataLoadedAtStart()
        {
            var sensor = Sensor.Start();
            sensor.Tick(Frames.Loading());
            // One centre lies inside the map and one near its far corner; each read position must
            // be within 32.4 map units on both axes.
            foreach (var center in new[] {new PointF(2000, 3000), new PointF(5039, 5039)})
            {
                sensor.Tick(Frames.Minimap(center));
                var pos = sensor.IngameManager.GetPlayerPos();
                Assert.InRange(pos.X, center.X - 32.4, center.X + 32.4);
                Assert.InRange(pos.Y, center.Y - 32.4, center.Y + 32.4);
                Assert.False(sensor.IngameManager.IsCircleVisible);
                Assert.False(sensor.IngameManager.IsJumping);
            }
            // Adding the blue bar and the white jump block is what turns IsCircleVisible and
            // IsJumping on.
            sensor.Tick(Frames.Minimap(new PointF(5039, 5039), true, true));
            Assert.True(sensor.IngameManager.IsCircleVisible);
            Assert.True(sensor.IngameManager.IsJumping);
        }

        [Fact]
        public void LiveStateIsSentOnChangeAndWhenTheResendTimeRunsOut()
        {
            using (var server = new TestServer())
            {
                var sensor = Sensor.Start();
                sensor.Tick(Frames.Lobby());
                Assert.Equal("Lobby", (string) JObject.Parse(server.Next("live"))["live"]["state"]);
                sensor.Tick(Frames.Lobby());
                // A second, unchanged lobby frame is expected to send nothing within the 500 wait.
                Assert.Null(server.Next("live", 500));
                // The resend time is a static setting, so the finally block puts it back to keep
                // it from affecting other tests.
                DebugSettings.TestCaseResendTime = 0.001;
                try
                {
                    sensor.Tick(Frames.Lobby());
                    Assert.NotNull(server.Next("live"));
                }
                finally
                {
                    DebugSettings.TestCaseResendTime = 0;
                }
            }
        }

        [Fact]
        public void HostCallbacks()
        {
            using (var server = new TestServer())
            {
                var sensor = Sensor.Start();
                sensor.Tick(Frames.Lobby());
                server.Next("live");
                // Update checks are allowed in the lobby but not once the fullscreen map shows a
                // match.
                Assert.True(sensor.CanCheckForUpdates);
                sensor.OnSensorActivated();
                sensor.Tick(Frames.Lobby());
                // After OnSensorActivated, an unchanged lobby frame is expected to send live state
                // again.
                Assert.NotNull(server.Next("live", 2000));
                sensor.OnActivationRequired();
                Assert.Equal("Unknown", sensor.IngameManager.GetInternGameState());
                sensor.Tick(Frames.Loading());
                sensor.Tick(FullMap());
                Assert.False(sensor.CanCheckForUpdates);
            }
        }

        [Fact]
        public void TestControlMovesTheCircleToThePhase()
        {
            var sensor = Sensor.Start();
            sensor.Tick(Frames.Loading());
            sensor.Tick(FullMap());
            // Before the test control the circle display is 0:-1. Setting phase 3 expects 2:29
            // while the state stays Ingame.
            Assert.Contains("display:0:-1", sensor.GetFullDebugString());
            sensor.OnTestControl("setCirclePhase", JObject.Parse("{\"type\":\"setCirclePhase\",\"json\":{\"phase\":3}}"));
            Assert.StartsWith("Ingame", sensor.GetFullDebugString());
            Assert.Contains("display:2:29", sensor.GetFullDebugString());
        }

        /// <summary>
        /// A match in the plane from a loading screen to the lobby, with the clock moving on by the
        /// seconds per frame; returns the live reports sent while ingame.
        /// </summary>
        private static JArray PlayMatch(TestServer server, double secondsPerFrame)
        {
            // Plays a loading frame, whose live post is skipped. Then 14 minimap frames follow y =
            // 0.5x + 1000 for x from 800 to 4700 in steps of 300, each collecting one live post.
            // The final lobby frame ends the match.
            var sensor = Sensor.Start();
            var ingame = new JArray();
            sensor.Tick(Frames.Loading());
            server.Next("live");
            for (var i = 0; i < 14; i++)
            {
                var x = 800 + i * 300;
                sensor.Tick(Frames.Minimap(new PointF(x, 0.5f * x + 1000)), secondsPerFrame);
                ingame.Add(JObject.Parse(server.Next("live")));
            }
            sensor.Tick(Frames.Lobby());
            return ingame;
        }

        [Fact]
        public void ReplayOfAMatchIsWrittenAndUploadedAtItsEnd()
        {
            var file = Directories.AppData + "lastReplay.json";
            File.Delete(file);
            using (var server = new TestServer())
            {
                // At 10 seconds per frame, the uploaded replay must equal lastReplay.json. Loading
                // the 14 collected live posts into a PUBGReplay must compress to the same JSON,
                // with 14 frames.
                var frames = PlayMatch(server, 10);
                var replay = server.Next("replay");
                Assert.Equal(replay, File.ReadAllText(file));
                var saved = new PUBGReplay();
                saved.LoafFromFile(new JObject {["frames"] = frames}.ToString());
                Assert.True(JToken.DeepEquals(JObject.Parse(replay), saved.ToCompressedJson()));
                Assert.Equal(14, ((JArray) saved.ToCompressedJson()["frames"]).Count);

                File.Delete(file);
                // The same path at 1 second per frame is expected to give neither an upload nor a
                // file.
                PlayMatch(server, 1);
                Assert.Null(server.Next("replay", 1500));
                Assert.False(File.Exists(file));
            }
        }
    }
}
