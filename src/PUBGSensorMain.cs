/*
 * Drives the game-specific sensor for each captured frame and publishes the result. DoTick
 * throttles how often AnlyseTick runs. AnlyseTick looks first for the fullscreen map (player
 * position, markers, circle), then for a cached small map whose colors are matched against two
 * loaded map images. It then treats a zoomed map as giving nothing, and otherwise classifies the
 * screen state, feeding every finding into IngameManager. DoTick then serializes IngameManager's
 * state and sends it when it changes or a resend interval passes. In-game frames go into a replay
 * that is swapped out and uploaded on a background thread when the game resets. OnInit must run
 * first, because it loads map data and wires the replay callbacks through Init.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PUBGSensor.net;
using PUBGSensor.PUBG.Ingame;
using PUBGSensor.MapLocation;
using PUBGSensor.PUBG.Ingame.Analysis;
using PUBGSensor.PUBG.Ingame.Analysis.dto;
using PUBGSensor.PUBG.Replays;
using SensorCore;
using SensorShared;
using SensorShared.Analyzer;
using SensorShared.GameManagement;
using SensorSystem;
using Directory = System.IO.Directory;

namespace PUBGSensor
{
    public class PUBGSensorMain : IGame
    {
        /// <summary>
        /// One analyzer is reused for every frame; after Begin, each branch of AnlyseTick reaches
        /// exactly one End call.
        /// </summary>
        private readonly BitmapAnalyzer _bitmapAnalyzer = new BitmapAnalyzer();
        private readonly FullMapFinder _fullMapFinder = new FullMapFinder();
        private readonly PUBGGameStateAnalyzer _gameStateAnalyzer = new PUBGGameStateAnalyzer();
        private readonly MapFinder _mapFinder = new MapFinder();
        private readonly MapLocationFinder _mapLocationFinder = new MapLocationFinder();
        /// <summary>
        /// Loaded only in full debug mode; DoTick draws it over the frame whenever it is set.
        /// </summary>
        private Bitmap _debugMapImage;

        /// <summary>
        /// MinValue makes the first send check see a huge gap, so the first state is sent at once.
        /// </summary>
        private DateTime _lastSend = DateTime.MinValue;
        /// <summary>
        /// Serialized state of the last send; because it starts empty, the first tick's state
        /// always differs from it.
        /// </summary>
        private string _lastStaticStateJson = "";
        /// <summary>
        /// Shared by the analysis throttle and the update flag in DoTick, which both compare
        /// against the same gap measured before the tick.
        /// </summary>
        private DateTime _lastTick = DateTime.MinValue;
        /// <summary>
        /// Cached small-map rectangle. It is searched for again only while Empty, and it is cleared
        /// when the state is StartingSoon or when it reaches the image bounds.
        /// </summary>
        private Rectangle _mapPosition = Rectangle.Empty;
        /// <summary>
        /// Filled from map.data and map2.data in OnInit, both loaded with the shared map.dat2, and
        /// passed together to the color-based position search.
        /// </summary>
        private PUBGMap _pubgMap;
        private PUBGMap _pubgMapRed;
        private SimpleShapeAnalyzer _simpleShapeAnalyzer;

        /// <summary>
        /// Replaced on game init and whenever UploadReplay takes the current one.
        /// </summary>
        private PUBGReplay _pubgReplay = new PUBGReplay();

        /// <summary>
        /// Seconds after which an unchanged state is sent again: a positive test override wins,
        /// otherwise 1 in game and 5 elsewhere.
        /// </summary>
        public double GetResendTime
        {
            get
            {
                if (DebugSettings.TestCaseResendTime > 0)
                {
                    return DebugSettings.TestCaseResendTime;
                }
                if (IngameManager.IsIngame) return 1.0;
                return 5.0;
            }
        }

        /// <summary>
        /// Any state other than these five returns false.
        /// </summary>
        public bool CanCheckForUpdates
        {
            get
            {
                return IngameManager.SimpleState == PUBGSimpleGameState.Lobby ||
                       IngameManager.SimpleState == PUBGSimpleGameState.GameStarted ||
                       IngameManager.SimpleState == PUBGSimpleGameState.StartingSoon ||
                       IngameManager.SimpleState == PUBGSimpleGameState.NoScreenCapture ||
                       IngameManager.SimpleState == PUBGSimpleGameState.SensorNotStartedAtStartOfGame;
            }
        }

        public PUBGIngameStateManager IngameManager { get; } = new PUBGIngameStateManager();

        public PUBGSensorMain()
        {
        }

        public void OnGameEnd()
        {
        }

        /// <summary>
        /// Runs analysis when due, logs state and sends the state JSON when needed. It returns true
        /// when 400 ms passed with the window present or fake mode on, or when the state was sent.
        /// </summary>
        public bool DoTick(Bitmap bitmap, bool didFindWindow)
        {
            var now = DateTime.Now;

            if (ReleaseSettings.FullDebugMode && DebugSettings.IsFakeGame)
            {
                now = TimeGiver.GetNow;
            }

            // Computed once before _lastTick changes, so both throttles below see the same gap;
            // for example, 500 ms with the window found both runs analysis and sets the update
            // flag.
            var dif = (now - _lastTick).TotalMilliseconds;
            // While the player is in the plane, every tick with a window is analyzed, with no time
            // gate.
            if (IngameManager.IsInPlane & didFindWindow)
            {
                AnlyseTick(bitmap);
                _lastTick = now;
            }
            else
            {
                // Here && binds tighter than ||. Analysis runs when the window is found and 400 ms
                // passed, or after 10 s even without a window, or in fake mode; a null bitmap then
                // marks the game as not running.
                if (didFindWindow && dif > 400 || dif > 10000 || DebugSettings.IsFakeGame && DebugSettings.FakeMode)
                {
                    AnlyseTick(bitmap);
                    _lastTick = now;
                }
            }
            Logging.ChangeState("WindowFound", didFindWindow.ToString());
            Logging.ChangeState("Background", IngameManager.IsBackground().ToString());
            Logging.ChangeState("Black", IngameManager.IsFullblack().ToString());
            Logging.ChangeState("State", IngameManager.GetStateString());
            Logging.ChangeState("IState", IngameManager.GetInternGameState());
            var needUpdate = false;
            if (didFindWindow || (DebugSettings.IsFakeGame && DebugSettings.FakeMode))
            {
                if (dif > 400)
                {
                    needUpdate = true;
                    _lastTick = now;
                }
            }

            // Runs after this tick's analysis and logging, before the state is read for sending.
            IngameManager.AfterTick();

            // Clears the small-map rectangle so it is searched for again on later ticks.
            if (IngameManager.SimpleState == PUBGSimpleGameState.StartingSoon)
            {
                _mapPosition = Rectangle.Empty;
            }

            // DEBUG MAP IMAGE
            if (ReleaseSettings.FullDebugMode)
            {
                // Draws the debug map 1.8 times larger at (10, 400) on the captured frame itself,
                // then marks the player and the circle on it.
                if (_debugMapImage != null && bitmap != null)
                {
                    using (var g = Graphics.FromImage(bitmap))
                    {
                        var scale = 1.8f;
                        var x1 = 10;
                        var y1 = 400;
                        var dest = new Rectangle(x1, y1, (int)(_debugMapImage.Width * scale), (int)(_debugMapImage.Height * scale));
                        var src = new Rectangle(0, 0, _debugMapImage.Width, _debugMapImage.Height);
                        g.DrawImage(_debugMapImage, dest, src, GraphicsUnit.Pixel);

                        var plpos = IngameManager.GetPlayerPos();
                        // Both axes scale map coordinates by dest.Width / mapSize, so a player at
                        // half of mapSize lands at the middle of dest's width.
                        var pos =
                        new Point(
                        (int) Math.Round(plpos.X*dest.Width/
                                                 (float) PUBGMap.mapSize),
                        (int) Math.Round(plpos.Y*dest.Width/
                                         (float) PUBGMap.mapSize));

                        // Each rectangle is offset by r/2 so the shape is centered on the player:
                        // a 4-pixel dot and rings of 10 and 40 pixels.
                        var r = 4;
                        g.FillEllipse(Brushes.Red, new Rectangle(dest.X + pos.X - r/2, dest.Y + pos.Y - r/2, r, r));
                        r = 10;
                        g.DrawEllipse(Pens.Red, new Rectangle(dest.X + pos.X - r/2, dest.Y + pos.Y - r/2, r, r));
                        r = 40;
                        g.DrawEllipse(Pens.Red, new Rectangle(dest.X + pos.X - r/2, dest.Y + pos.Y - r/2, r, r));

                        var c = IngameManager.GetCircleRect();
                        g.DrawEllipse(Pens.White,
                        dest.X + (dest.Width*c.Left/(float) PUBGMap.mapSize),
                        dest.Y + (dest.Height*c.Top/(float) PUBGMap.mapSize),
                        dest.Width*c.Width/(float) PUBGMap.mapSize,
                        dest.Width*c.Height/(float) PUBGMap.mapSize);
                    }
                }
            }

            // Sends when the serialized state changed or at least GetResendTime seconds have
            // passed; for example, in game with an unchanged state, a gap of 1.2 s triggers a
            // resend.
            var obj = IngameManager.BuildStaticStateJson();
            var state = obj.ToString();
            var timeDif = DateTime.Now - _lastSend;
            if (state != _lastStaticStateJson || !(timeDif.TotalSeconds < GetResendTime))
            {
                needUpdate = true;
                _lastSend = DateTime.Now;
                // MakeRelative is applied before wrapping, so the sent JSON and the replay frame
                // both carry its output.
                JObject json = SensorNetwork.GetFullLiveJson(IngameManager.MakeRelative(obj));
                SensorNetwork.SendInfo(json);
                var jObject1 = (JObject) json["live"];
                if (jObject1["state"] != null)
                {
                    var s = (string) jObject1["state"];
                    // Only frames whose live state is "ingame", compared case-insensitively, go
                    // into the replay.
                    if (s != null && s.ToLower() == "ingame")
                    {
                        _pubgReplay.AddFrame(json);
                    }
                }
                // Updated only on send, so later ticks compare against what was last sent.
                _lastStaticStateJson = state;
            }

            return needUpdate;
        }

        public string WindowName => "PLAYERUNKNOWN";

        public string ProcessName => "tslgame";

        public bool IsRunning { get; set; }

        public string GameName => "PUBG";

        /// <summary>
        /// Only "setCirclePhase" is handled: the phase is read as an integer from
        /// json["json"]["phase"], and other types are ignored.
        /// </summary>
        public void OnTestControl(string type, JObject json)
        {
            if (type == "setCirclePhase")
            {
                var req = json["json"];
                int phase = (int) req["phase"];
                IngameManager.SetCirclePhaseForTest(phase);
            }
        }

        public string GetFullDebugString()
        {
            return IngameManager.GetStateString() + " \r\n" +
                   "display:" + IngameManager.CircleDisplayTime + "\r\n" +
                   "time: " + IngameManager.TimeSinceGameStart + "s, \r\n" +
                   "ctime: " + IngameManager.TimeSinceCircleStart + " \r\n" +
                   "Jumping: " + IngameManager.IsJumping + " \r\n" +
                   "pos:" + IngameManager.GetCurrentPlayerPositionForDebug() + " \r\n" +
                   "speed " + IngameManager.CurrentPlayerSpeed;
        }

        public void OnActivationRequired()
        {
            // Resets to Unknown so state detection starts over.
            IngameManager.SetState(PUBGGameState.Unknown);
        }

        public void OnSensorActivated()
        {
            SendInitialInfo();
        }

        /// <summary>
        /// Init runs before the data loads so both map objects exist. A missing file shows a
        /// message and shuts the application down. Both maps load with the same map.dat2 path.
        /// </summary>
        public void OnInit()
        {
            Init(new PUBGMap(), new PUBGMap());

            var dataFolder = Directories.ProgramData + @"\data\map.data";
            var dat2 = Directories.ProgramData + @"\data\map.dat2";
            if (File.Exists(dataFolder))
                _pubgMap.LoadMapFromData(dataFolder, dat2);
            else
            {
                MainApplication.ShowMessageBox("Map data not installed correctly. Please try to repair or reinstall.");
                MainApplication.Shutdown();
            }


            var map2 = Directories.ProgramData + @"\data\map2.data";


            if (File.Exists(map2))
                _pubgMapRed.LoadMapFromData(map2, dat2);
            else
            {
                MainApplication.ShowMessageBox("Map data 2 not installed correctly. Please try to repair or reinstall.");
                MainApplication.Shutdown();
            }
        }

        public void OnGameStart()
        {
        }

        /// <summary>
        /// Takes the maps as arguments. It creates the shape analyzer over the shared bitmap
        /// analyzer, which AnlyseTick needs, and in full debug mode loads the debug map image.
        /// </summary>
        public void Init(PUBGMap pubgMap, PUBGMap pubgMapRed)
        {
            _pubgMap = pubgMap;
            _pubgMapRed = pubgMapRed;

            _simpleShapeAnalyzer = new SimpleShapeAnalyzer(_bitmapAnalyzer);

            if (ReleaseSettings.FullDebugMode)
                _debugMapImage = new Bitmap(Image.FromFile(DebugSettings.MapFileName));
            InitReplays();
        }

        private void InitReplays()
        {
            // A new game starts a fresh replay, and a game reset uploads the current one.
            IngameManager.OnInitGame = () => { _pubgReplay = new PUBGReplay(); };
            IngameManager.OnGameReset = () => { UploadReplay(); };
        }

        public void UploadReplay()
        {
            // Swapped before the thread starts, so frames added meanwhile go to the new replay
            // rather than the one being uploaded.
            var replay = _pubgReplay;
            _pubgReplay = new PUBGReplay();
            new Thread(() =>
            {
                // Everything runs inside this try, so any exception on the background thread is
                // logged rather than left unhandled.
                try
                {
                    if (!replay.IsValidReplay())
                    {
                        replay.IsValidReplay();
                        Logging.Info("Replay is too short, not uploading it");
                        return;
                    }

                    var json = replay.ToCompressedJson();
                    if (json == null)
                    {
                        Logging.Info("Replay is null, not uploading it");
                        return;
                    }
                    // A UTF-8 copy is written to AppData as lastReplay.json before upload; a write
                    // failure is only logged and the upload still proceeds.
                    var bytes = Encoding.UTF8.GetBytes(json.ToString());
                    try
                    {
                        File.WriteAllBytes(Directories.AppData + "lastReplay.json", bytes);
                    }
                    catch (Exception e)
                    {
                        Logging.Error("couldnt write replay file", e);
                    }
                    var task = SensorNetwork.SendReplayData(bytes);
                    // Waits up to 120 s, and Result then blocks until the send task completes if
                    // it has not yet.
                    task.Wait(120000);
                    if (task.Result)
                    {
                        Logging.Info("replay successfully uploaded");
                    }
                    else
                    {
                        Logging.Error("replay could not be uploaded", null);
                    }
                }
                catch (Exception e)
                {
                    Logging.Error("could not upload replay ", e);
                }
            }).Start();
        }

        public void AnlyseTick(Bitmap offscreenImage)
        {
            // A null frame marks the game not running and fully black. Otherwise the frame is
            // bound with Begin and adapted to its scale before the searches.
            if (offscreenImage == null)
            {
                IngameManager.SetState(PUBGGameState.NotRunning);
                IngameManager.SetFullBlack(true);
                return;
            }

            _bitmapAnalyzer.Begin(offscreenImage);
            _bitmapAnalyzer.AdaptToScaledImage();

            Logging.Trace("FindFullscreenMap");

            var t1 = DateTime.Now;
            bool zoomedIn;
            // zoomedIn is used only later, when neither map view yields a starting point.
            var fullscreenMapPosition = _fullMapFinder.FindFullscreenMap(_bitmapAnalyzer, out zoomedIn);
            var t2 = DateTime.Now;

            Logging.Debug("FindFullscreenMap " + fullscreenMapPosition + " " + (t2 - t1).TotalMilliseconds);


            if (fullscreenMapPosition != Rectangle.Empty)
            {
                Logging.Trace("FindPlayerPosition");
                t1 = DateTime.Now;
                var pos = _fullMapFinder.FindPlayerPosition(fullscreenMapPosition, _bitmapAnalyzer);
                t2 = DateTime.Now;
                Logging.Debug("FindPlayerPosition " + (t2 - t1).TotalMilliseconds);
                t1 = DateTime.Now;
                // Marker search builds a new shape analyzer over the same bitmap analyzer on each
                // call.
                var markers = _fullMapFinder.FindActiveMarkers(fullscreenMapPosition,
                    new SimpleShapeAnalyzer(_bitmapAnalyzer));
                IngameManager.SetMarkers(markers);
                t2 = DateTime.Now;
                Logging.Debug("FindMarkers " + (t2 - t1).TotalMilliseconds);


                Logging.Debug("FindPlayerPosition " + pos);

                _bitmapAnalyzer.End();

                // Circle search is skipped only when a circle is already visible and no next
                // circle can exist, unless the circle debug flag is set.
                if (IngameManager.IsCircleVisible && IngameManager.NextCircleCouldExist() ||
                    !IngameManager.IsCircleVisible || DebugSettings.MapCircleDetectionDebug)
                {
                    Logging.Trace("FindCircle");
                    t1 = DateTime.Now;
                    // The known circle, in map coordinates, becomes a screen rectangle: each value
                    // is multiplied by the map's width or height, divided by mapSize and shifted
                    // by the map's offset. Without a known circle, the whole map is searched.
                    var around = IngameManager.GetCircleRect();
                    if (around != Rectangle.Empty)
                    {
                        around = new Rectangle(
                        around.Left*fullscreenMapPosition.Width/PUBGMap.mapSize + fullscreenMapPosition.Left,
                        around.Top*fullscreenMapPosition.Height/PUBGMap.mapSize + fullscreenMapPosition.Top,
                        around.Width*fullscreenMapPosition.Width/PUBGMap.mapSize,
                        around.Height*fullscreenMapPosition.Height/PUBGMap.mapSize);
                    }
                    else
                    {
                        around = fullscreenMapPosition;
                    }

                    var expectedCircleSizeInPercent = IngameManager.ExpectedCircleSizeInPercent();
                    float expectedMinRadius;

                    // Startkreis ist der gesamte map screenshot
                    if (expectedCircleSizeInPercent < 0)
                    {
                        expectedCircleSizeInPercent = fullscreenMapPosition.Width*0.30f;
                        expectedMinRadius = fullscreenMapPosition.Width/2f;
                    }
                    else
                    {
                        // The fraction is scaled by map height and shrunk by d, which is 5%
                        // clamped to 2..5; the minimum radius is size plus 2d. For example, 0.2 of
                        // a 1000-pixel map gives 200, d is clamped from 10 to 5, size becomes 195
                        // and minimum radius 205.
                        expectedCircleSizeInPercent *= fullscreenMapPosition.Height;

                        var d = (int) (expectedCircleSizeInPercent*0.05f);
                        if (d > 5)
                        {
                            d = 5;
                        }
                        if (d < 2)
                        {
                            d = 2;
                        }
                        expectedCircleSizeInPercent -= d;
                        expectedMinRadius = expectedCircleSizeInPercent + d*2;
                    }

                    float expectedMinPlayerRadius =
                    _fullMapFinder.GetExpectedMinPlayerSizeInMap(fullscreenMapPosition);

                    // All four conditions must hold. With minimum radius 205 the search area must
                    // be wider than 410 pixels, and phases above 6 are not searched.
                    if (around.Width*0.5f*1.0f > expectedMinRadius && IngameManager.CirclePhase <= 6 &&
                        expectedCircleSizeInPercent > expectedMinPlayerRadius*1.01f &&
                        around.Width > expectedMinRadius*1.1f)
                    {
                        var rect = _fullMapFinder.FindWhiteCircle(fullscreenMapPosition, around,
                        _simpleShapeAnalyzer,
                        expectedCircleSizeInPercent,
                        expectedMinRadius);

                        Logging.Trace("FindCircle " + pos);
                        if (rect != Rectangle.Empty)
                        {
                            // On first detection the circle is marked as started before it is
                            // stored.
                            if (!IngameManager.IsCircleVisible)
                            {
                                IngameManager.SetCircleHasStarted(true);
                            }
                            var whiteR = rect.Width*0.5f;
                            Logging.Debug("SetCircle " + whiteR);
                            IngameManager.SetCircle(rect);
                            Logging.Trace("SetCircle");
                        }
                    }
                }

                t2 = DateTime.Now;
                Logging.Debug("FindCircle " + (t2 - t1).TotalMilliseconds);
                // The position is applied only when found, unless the circle debug flag forces it.
                if (pos != PointF.Empty || DebugSettings.MapCircleDetectionDebug)
                {
                    Logging.Trace("SetPos");
                    SetPos(pos);
                    Logging.Trace("SetPos end");
                }
            }
            else
            {
                // If no map was found, try to find sub-map!
                if (_mapPosition == Rectangle.Empty)
                {
                    Logging.Trace("FindMapPosition");
                    _mapPosition = _mapFinder.FindMapPosition(_bitmapAnalyzer, _simpleShapeAnalyzer);
                    // The found rectangle is inset by one on the left and top while keeping right
                    // and bottom, so (100,200,50,50) becomes (101,201,49,49).
                    if (_mapPosition != Rectangle.Empty)
                        _mapPosition = new Rectangle(_mapPosition.Left + 1, _mapPosition.Top + 1,
                        _mapPosition.Width - 1, _mapPosition.Height - 1);
                    Logging.Debug("FindMapPosition " + _mapPosition);
                }

                var mapitemStartingPoint = PointF.Empty;
                if (_mapPosition != Rectangle.Empty)
                {
                    // A cached rectangle whose bottom reaches either image dimension is dropped,
                    // so it is searched for again next tick.
                    if (_mapPosition.Bottom >= _bitmapAnalyzer.Width ||
                        _mapPosition.Bottom >= _bitmapAnalyzer.Height)
                    {
                        _mapPosition = Rectangle.Empty;
                    }
                    else
                    {
                        Logging.Trace("FindLines");
                        // An Empty result leads to the zoomed or state-classification branches
                        // below.
                        mapitemStartingPoint = _mapLocationFinder.FindLines(_simpleShapeAnalyzer, _mapPosition);
                        Logging.Debug("FindLines " + mapitemStartingPoint);
                        if (!IngameManager.IsCircleVisible)
                        {
                            // Checked on the small map only while no circle is visible yet.
                            if (MapCircleAndFlightAnalysis.HasCircleStarted(_mapPosition, _simpleShapeAnalyzer))
                            {
                                IngameManager.SetCircleHasStarted(true);
                            }
                            Logging.Trace("HasCircleStarted end");
                        }
                    }
                }

                if (mapitemStartingPoint != PointF.Empty)
                {
                    if (ReleaseSettings.FullDebugMode)
                    {
                        // Debug cross of two 100-pixel aqua bars drawn from the starting point.
                        _bitmapAnalyzer.DrawRectangle(
                            new Rectangle((int)mapitemStartingPoint.X, (int)mapitemStartingPoint.Y, 100, 2),
                            Color.Aqua, 1);
                        _bitmapAnalyzer.DrawRectangle(
                            new Rectangle((int)mapitemStartingPoint.X, (int) mapitemStartingPoint.Y, 2, 100),
                            Color.Aqua, 1);
                    }
                    Logging.Trace("CalculatePlayerPositionByMapColors");
                    // Both loaded maps go into the color match, and an Empty result means no
                    // position.
                    var pos = _mapLocationFinder.CalculatePlayerPositionByMapColors((int) mapitemStartingPoint.X,
                        (int)    mapitemStartingPoint.Y, _bitmapAnalyzer, _mapPosition, _pubgMap, _pubgMapRed);

                    Logging.Debug("CalculatePlayerPositionByMapColors " + pos);
                    Logging.Trace("HasCircleStarted");

                    if (pos != PointF.Empty)
                    {
                        var jump = MapCircleAndFlightAnalysis.IsJumping(_simpleShapeAnalyzer);
                        IngameManager.SetIsJumping(jump);
                        _bitmapAnalyzer.End();
                        SetPos(pos);
                        Logging.Trace("HasCircleStarted 3");
                    }
                    else
                    {
                        // A found starting point without a position still sets the state to
                        // Ingame.
                        Logging.Trace("Ingame 1");
                        IngameManager.SetState(PUBGGameState.Ingame);
                        _bitmapAnalyzer.End();
                        Logging.Trace("Ingame 2");
                    }
                }
                else if (zoomedIn)
                {
                    // A zoomed map yields nothing this tick, and the state is left unchanged.
                    _bitmapAnalyzer.End();
                    Logging.Trace("Zoomed map");
                }
                else
                {
                    Logging.Trace("anaylzeGameState");
                    var state = _gameStateAnalyzer.anaylzeGameState(_bitmapAnalyzer, _simpleShapeAnalyzer);
                    // FullBlack drives both the black flag and the state.
                    IngameManager.SetFullBlack(state == PUBGGameState.FullBlack);
                    Logging.Trace("anaylzeGameState " + state);
                    IngameManager.SetState(state);
                    Logging.Trace("end 3");
                    _bitmapAnalyzer.End();
                    Logging.Trace("end 4");
                }
            }
        }

        private void SetPos(PointF pos)
        {
            // A position that IngameManager rejects is not stored and switches the state to
            // Unknown.
            if (IngameManager.IsPossiblePosition(pos))
            {
                IngameManager.SetState(PUBGGameState.Ingame);
                IngameManager.SetPlayerPosition(pos);
            }
            else
            {
                IngameManager.SetState(PUBGGameState.Unknown);
            }
        }


        public void SendInitialInfo()
        {
            // Setting _lastSend a day back exceeds the 1- or 5-second resend interval, so the next
            // DoTick sends the full state.
            _lastSend = DateTime.Now.AddDays(-1);
        }
    }
}
