/*
 * Either builds map data or runs the sensor. With exactly five arguments and "map" first, it loads
 * a palette from args[2] and a map image from args[1], then saves with args[3] and args[4].
 * Otherwise it initialises and activates the sensor and starts a background reader of console
 * lines. It then replays the screenshots of folder args[0] (optional seconds per frame in args[1])
 * or loops over the live primary screen. Every frame goes through Tick, which first hands on the
 * queued control messages, then the frame.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PUBGSensor.MapLocation;
using SensorCore;
using SensorShared.GameManagement;
using SensorSystem;

namespace PUBGSensor
{
    /// <summary>
    /// The host of the sensor: feeds it the live screen or a recorded game, or builds map data.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Filled by the console reader thread and emptied by Tick, so it is a ConcurrentQueue,
        /// shared without a lock.
        /// </summary>
        private static readonly ConcurrentQueue<string> TestControlLines = new ConcurrentQueue<string>();

        public static void Main(string[] args)
        {
            // Any other argument count falls through to the sensor, where a lone "map" would be
            // taken as a replay folder.
            if (args.Length == 5 && args[0] == "map")
            {
                var map = new PUBGMap();
                map.LoadPalette(new Bitmap(args[2]));
                map.LoadMap(new Bitmap(args[1]));
                map.SaveMapToData(args[3], args[4]);
                return;
            }

            IGame game = new PUBGSensorMain();
            game.OnInit();
            game.OnSensorActivated();
            // IsBackground lets the process end when Main returns, even while ReadLine is still
            // waiting for input.
            new Thread(ReadTestControlLines) {IsBackground = true}.Start();
            if (args.Length > 0)
            {
                // Parsed with the invariant culture so "0.5" means half a second on any locale;
                // the default is one second per frame.
                PlayRecordedGame(game, args[0],
                    args.Length > 1 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 1);
            }
            else
            {
                RunLive(game);
            }
        }

        private static void ReadTestControlLines()
        {
            string line;
            // ReadLine gives null at the end of input, which ends this thread.
            while ((line = Console.ReadLine()) != null)
            {
                TestControlLines.Enqueue(line);
            }
        }

        /// <summary>
        /// Hands on the test-control lines read so far, then one frame, and prints the status.
        /// </summary>
        private static void Tick(IGame game, Bitmap frame, bool didFindWindow)
        {
            string line;
            // Messages are handled before the frame, so one that arrives during a tick takes
            // effect on the next one. A line that is not a JSON object makes JObject.Parse throw.
            while (TestControlLines.TryDequeue(out line))
            {
                var message = JObject.Parse(line);
                game.OnTestControl((string) message["type"], message);
            }
            game.DoTick(frame, didFindWindow);
            Console.WriteLine(game.GetFullDebugString());
            // Limits the loop to at most about ten ticks a second; replay time comes from
            // secondsPerFrame, not from this pause.
            Thread.Sleep(100);
        }

        /// <summary>
        /// The screenshots in the folder, in name order, replace the live screen; the clock moves on
        /// by secondsPerFrame with each one.
        /// </summary>
        private static void PlayRecordedGame(IGame game, string folder, double secondsPerFrame)
        {
            DebugSettings.IsFakeGame = true;
            DebugSettings.FakeMode = true;
            SystemAnalyzer.Method = ScreenAnalysationMethod.PerfectCapture;
            // The clock moves on before each tick. With 0.5 the first frame sees start plus 0.5 s,
            // the second plus 1 s.
            TimeGiver.FakeNow = DateTime.Now;
            // Ordinal order puts "frame10" before "frame2", so file names need zero padding to
            // play in sequence.
            foreach (var file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                DebugSettings.CurrentFakeImageName = Path.GetFileName(file);
                TimeGiver.FakeNow = TimeGiver.FakeNow.Value.AddSeconds(secondsPerFrame);
                // The bitmap is disposed right after its tick.
                using (var frame = new Bitmap(file))
                {
                    Tick(game, frame, true);
                }
            }
        }

        private static void RunLive(IGame game)
        {
            while (true)
            {
                // IsRunning is updated before the event, so OnGameStart or OnGameEnd fires once
                // per change.
                var running = Process.GetProcessesByName(game.ProcessName).Length > 0;
                if (running != game.IsRunning)
                {
                    game.IsRunning = running;
                    if (running)
                    {
                        game.OnGameStart();
                    }
                    else
                    {
                        game.OnGameEnd();
                    }
                }
                if (!running)
                {
                    // Without the game, ticks go on with no frame and didFindWindow false.
                    SystemAnalyzer.Method = ScreenAnalysationMethod.NoWindow;
                    Tick(game, null, false);
                    continue;
                }
                SystemAnalyzer.Method = ScreenAnalysationMethod.PerfectCapture;
                // Only the primary screen is captured.
                var bounds = Screen.PrimaryScreen.Bounds;
                using (var frame = new Bitmap(bounds.Width, bounds.Height))
                {
                    using (var graphics = Graphics.FromImage(frame))
                    {
                        graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
                    }
                    Tick(game, frame, true);
                }
            }
        }
    }
}
