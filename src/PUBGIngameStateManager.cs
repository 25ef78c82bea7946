/*
 * Tracks one match from screen-analysis signals. SetState maps coarse PUBGGameState values onto
 * PUBGSimpleGameState and runs the init and reset hooks. SetPlayerPosition, SetIsJumping,
 * SetCircleHasStarted and SetCircle record position, jump and circle data. AfterTick detects a
 * jump after landing and refits the plane route from the positions gathered while in the plane.
 * BuildStaticStateJson, followed by MakeRelative, turns this state into JSON with coordinates
 * divided by the map size and times given in seconds. Match timers count from _lastGameStart,
 * which is set by the first position received while Ingame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json.Linq;
using PUBGSensor.Amplitude;
using PUBGSensor.Common;
using PUBGSensor.Common.SensorMath;
using PUBGSensor.MapLocation;
using PUBGSensor.net;
using PUBGSensor.PUBG.Ingame.Analysis.dto;
using SensorCore;
using SensorShared;

namespace PUBGSensor
{
    /// <summary>
    /// Coarse state supplied by the caller; only SetState consumes it, and a value equal to the
    /// previous one is ignored.
    /// </summary>
    public enum PUBGGameState
    {
        Lobby,
        Ingame,
        Starting,
        Running,
        NotRunning,
        Unknown,
        LoadingStart,
        LoadingAfterGame,
        FullBlack
    }
}

namespace PUBGSensor.PUBG.Ingame
{
    /// <summary>
    /// Derived state exposed through SimpleState and written as the JSON "state" field; only Ingame
    /// makes IsIngame true.
    /// </summary>
    public enum PUBGSimpleGameState
    {
        GameNotStarted,
        GameStarted,
        Lobby,
        StartingSoon,
        GameFinished,
        NoScreenCapture,
        Ingame,
        SensorNotStartedAtStartOfGame,
    }

    /// <summary>
    /// Names written to the JSON "method" field; every fallback name and NoCapture becomes
    /// NoCapture while the full-black flag is set.
    /// </summary>
    public enum PublicCaptureState
    {
        Unknown,
        Perfect,
        Fb1,
        Fb2,
        Fb3,
        NoCapture,
    }

    public class PUBGIngameStateManager
    {
        /// <summary>
        /// Set to two seconds before the circle first became visible; TimeSinceCircleStart counts
        /// from here.
        /// </summary>
        private DateTime _circleStartTime = DateTime.MinValue;
        private Rectangle _currentCircle = Rectangle.Empty;
        private PUBGGameState _currentGameState = PUBGGameState.Unknown;
        /// <summary>
        /// Plane position count at the last route fit; AfterTick refits only when the count
        /// differs.
        /// </summary>
        private int _didCalculatePlane;
        /// <summary>
        /// Last accepted position; Reset puts it at (-100,-100) until the first Ingame position
        /// seeds it.
        /// </summary>
        private PointF _currentPlayerPos = PointF.Empty;
        private DateTime _currentPlayerPosTime = DateTime.MinValue;
        private bool _hasJumpedOut;
        private bool _hasPlayerLanded;
        /// <summary>
        /// Seconds since game start at the first jump, or -1 before any jump; _playerLanded below
        /// works the same way for landing.
        /// </summary>
        private float _jumpOutTime = -1;
        private float _playerLanded = -1;
        /// <summary>
        /// Time of the last SetCircle call, or of the 30-second fallback in NextCircleCouldExist.
        /// </summary>
        private DateTime _lastCircleTry = DateTime.MinValue;
        private DateTime _lastGameStart = DateTime.MinValue;

        private bool _background;
        private Rectangle _circleBefore = Rectangle.Empty;
        private DateTime _lastValidStateTime = DateTime.MinValue;

        private PUBGSimpleGameState _simpleState = PUBGSimpleGameState.GameNotStarted;
        private List<PointF> _planePositions = new List<PointF>();

        private bool _hasGameLoaded;

        /// <summary>
        /// Circle phase number recorded when a circle of a new size was last accepted; -1 means
        /// none yet.
        /// </summary>
        private int _lastFoundCircle = -1;
        /// <summary>
        /// False after Reset until the first position arrives while Ingame, which starts the match
        /// clock.
        /// </summary>
        private bool _isMapRunning;
        public PointF PlaneStart { get; private set; } = new PointF(-1, -1);
        public PointF PlaneEnd { get; private set; } = new PointF(-1, -1);
        public Action OnInitGame;
        public Action OnGameReset;
        public float CurrentPlayerSpeed { get; private set; } = 0;
        /// <summary>
        /// Running sum, maximum and count of per-update speeds; these are read only by the
        /// fake-mode log line and cleared by DoResetGame.
        /// </summary>
        private float _addedPositionQuality = 0;
        private float _maxPositionQuality = 0;
        private int _positionQualityCount = 0;

        /// <summary>
        /// Zero unless Ingame and the circle is visible.
        /// </summary>
        public float TimeSinceCircleStart
        {
            get
            {
                if (IsIngame && IsCircleVisible)
                {
                    return (float)(TimeGiver.GetNow - _circleStartTime).TotalSeconds;
                }

                return 0;
            }
        }

        /// <summary>
        /// Returns -1 before the first jump. For example, a jump at 90 s and a game time of 150 s
        /// give 60.
        /// </summary>
        public float TimeSinceJumpOut
        {
            get
            {
                if (IsIngame && _hasJumpedOut)
                {
                    return TimeSinceGameStart - _jumpOutTime;
                }

                return -1;
            }
        }

        public float TimeSinceLand
        {
            get
            {
                if (IsIngame && _hasPlayerLanded)
                {
                    return TimeSinceGameStart - _playerLanded;
                }

                return -1;
            }
        }

        public float TimeSinceGameStart
        {
            get
            {
                if (IsIngame)
                {
                    return (float)(TimeGiver.GetNow - _lastGameStart).TotalSeconds;
                }

                return 0;
            }
        }

        public bool IsJumping { get; private set; } = false;
        public bool IsIngame
        {
            get { return _simpleState == PUBGSimpleGameState.Ingame; }
        }
        private bool _wasInGame;

        private List<MarkerInfo> _markers = new List<MarkerInfo>();

        public bool IsCircleVisible { get; private set; }

        /// <summary>
        /// After Reset both flags are false, so the player counts as in the plane until the first
        /// jump; a visible circle always overrides this to false.
        /// </summary>
        public bool IsInPlane
        {
            get
            {
                if (IsCircleVisible)
                {
                    return false;
                }
                return !_hasJumpedOut;
            }
        }

        public PUBGSimpleGameState SimpleState
        {
            get { return _simpleState; }
        }

        /// <summary>
        /// Splits the seconds without zero padding, so 125 becomes "2:5".
        /// </summary>
        public string CircleDisplayTime
        {
            get
            {
                int timeInSec = CircleTimings.GetCircleDisplayTime((int)TimeSinceCircleStart);
                int min = timeInSec / 60;
                int sec = timeInSec - min * 60;
                return min + ":" + sec;
            }
        }

        /// <summary>
        /// keeps track of the bigger game state
        /// </summary>
        /// <param name="state"></param>
        public void SetState(PUBGGameState state)
        {
            // Repeated states return early, so the reset and init hooks run only on an actual
            // change.
            if (state == _currentGameState)
            {
                return;
            }

            switch (state)
            {
                case PUBGGameState.Lobby:
                    // Reaching the lobby after a match has loaded ends that match.
                    if (_hasGameLoaded)
                    {
                        DoResetGame();
                    }

                    _simpleState = PUBGSimpleGameState.Lobby;
                    break;
                case PUBGGameState.LoadingStart:
                case PUBGGameState.Starting:
                    // Starting again after having been Ingame means a new match with no lobby in
                    // between, so the old one is closed before the new one starts.
                    if (_wasInGame)
                    {
                        DoResetGame();
                        _hasGameLoaded = false;
                    }
                    // LoadingStart followed by Starting calls InitNewGame only once, because
                    // _hasGameLoaded stays true.
                    if (!_hasGameLoaded)
                    {
                        InitNewGame();
                    }

                    _hasGameLoaded = true;
                    _simpleState = PUBGSimpleGameState.StartingSoon;
                    break;
                case PUBGGameState.Ingame:
                    // Ingame is accepted only if loading was seen; otherwise the state becomes
                    // SensorNotStartedAtStartOfGame, IsIngame stays false and all timers read 0 or
                    // -1.
                    if (_simpleState == PUBGSimpleGameState.StartingSoon || _hasGameLoaded ||
                        _simpleState == PUBGSimpleGameState.Ingame)
                    {
                        _wasInGame = true;
                        _simpleState = PUBGSimpleGameState.Ingame;

                    }
                    else
                    {
                        _simpleState = PUBGSimpleGameState.SensorNotStartedAtStartOfGame;
                    }
                    break;
                case PUBGGameState.FullBlack:
                    // FullBlack, Unknown and Running only lift GameNotStarted to GameStarted and
                    // leave any other state as it is.
                    if (_simpleState == PUBGSimpleGameState.GameNotStarted)
                    {
                        _simpleState = PUBGSimpleGameState.GameStarted;
                    }
                    break;
                case PUBGGameState.NotRunning:
                    _simpleState = PUBGSimpleGameState.GameNotStarted;
                    break;
                case PUBGGameState.Unknown:
                case PUBGGameState.Running:
                    if (_simpleState == PUBGSimpleGameState.GameNotStarted)
                    {
                        _simpleState = PUBGSimpleGameState.GameStarted;
                    }
                    break;
            }

            _currentGameState = state;
        }

        /// <summary>
        /// Clears the load flags and speed statistics and fires the end hooks; collected match data
        /// stays until InitNewGame calls Reset.
        /// </summary>
        private void DoResetGame()
        {
            _wasInGame = false;
            _hasGameLoaded = false;
            _addedPositionQuality = 0;
            _maxPositionQuality = 0;
            _positionQualityCount = 0;
            AfterGame();
        }

        private void AfterGame()
        {
            OnGameReset?.Invoke();
            SensorAmplitude.MatchEnded();
        }

        /// <summary>
        ///     does prepare the game state for a game run
        /// </summary>
        private void InitNewGame()
        {
            Reset();
            OnInitGame?.Invoke();
            SensorAmplitude.MatchStart();

        }

        /// <summary>
        ///     resets all the collected information
        /// </summary>
        private void Reset()
        {
            _lastFoundCircle = -1;
            _markers = new List<MarkerInfo>();
            _isMapRunning = false;
            IsCircleVisible = false;
            IsJumping = false;
            _currentCircle = Rectangle.Empty;
            _circleBefore = Rectangle.Empty;
            _lastCircleTry = DateTime.MinValue;
            _planePositions = new List<PointF>();
            _hasPlayerLanded = false;
            _hasJumpedOut = false;
            _playerLanded = -1f;
            _jumpOutTime = -1;
            _didCalculatePlane = 0;
            _currentPlayerPos = new PointF(-100, -100);
            PlaneStart = new PointF(-1, -1);
            PlaneEnd = new PointF(-1, -1);
        }

        /// <summary>
        ///     keeps track of the current player position
        /// </summary>
        /// <param name="pos"></param>
        public void SetPlayerPosition(PointF pos)
        {
            // While in the plane, every changed position is kept for the route fit, even one that
            // is later rejected as implausible.
            if (IsInPlane)
            {
                if (pos != _currentPlayerPos)
                {
                    _planePositions.Add(pos);
                }
            }

            // Seeding the previous position here makes the first distance 0; timediff is then 0,
            // so that update counts as a bad change.
            if (!_isMapRunning && IsIngame)
            {
                _isMapRunning = true;
                _lastGameStart = TimeGiver.GetNow;
                _currentPlayerPosTime = TimeGiver.GetNow;
                _currentPlayerPos = pos;
            }
            float dist = (float) Math.Sqrt(Math.Pow(pos.X - _currentPlayerPos.X, 2) + Math.Pow(pos.Y - _currentPlayerPos.Y, 2));
            int timediff = (int) ((TimeGiver.GetNow - _currentPlayerPosTime).TotalMilliseconds /
                                  DebugSettings.TimeFactor);
            Logging.Trace("position distance " + dist);
            // For example, 30 units in 1000 ms is 30 per second and plausible, while 80 units in
            // 1000 ms is not; the negated comparison also rejects NaN.
            bool isBadChange = timediff <= 0 || !(dist / (timediff * 0.001f) < 50.0f);
            if (ReleaseSettings.FullDebugMode && DebugSettings.FakeMode && !DebugSettings.IsFakeGame)
            {
                if (DebugSettings.DisableBadCheck)
                {
                    isBadChange = false;
                }
            }

            // Speed in units per second, or the raw distance when timediff is 0.
            float quality = dist;
            if (timediff > 0)
            {
                quality = quality / (timediff * 0.001f);
            }
            _addedPositionQuality += quality;
            // The maximum ignores updates made in the plane or while jumping.
            if (!IsInPlane)
            {
                if (quality > _maxPositionQuality && !IsJumping)
                {
                    _maxPositionQuality = quality;
                }
            }

            _positionQualityCount++;
            if (DebugSettings.FakeMode)
            {
                Logging.Info("Position dist " + Math.Round(quality) + " " + Math.Round(dist) + " " + timediff + " " + DebugSettings.CurrentFakeImageName + " " + pos + " " + (_addedPositionQuality / _positionQualityCount) + " " + _maxPositionQuality);
            }
            if (!IsInPlane && isBadChange)
            {
                Logging.Error("bad position " + dist + " " + timediff);
            }
            // Besides plausible moves and plane updates, a gap over 20000 scaled ms is accepted,
            // so the position cannot stay stuck after a long pause.
            if (IsInPlane || !isBadChange || timediff > 20000)
            {
                if (timediff > 0)
                {
                    CurrentPlayerSpeed = (float) Math.Sqrt(Math.Pow(pos.X - _currentPlayerPos.X, 2) +
                                             Math.Pow(pos.Y - _currentPlayerPos.Y, 2)) / DebugSettings.GetTimeDifInSec(timediff);
                }
                else
                {
                    CurrentPlayerSpeed = 0;
                }
                Logging.Trace("currentSpeed " + CurrentPlayerSpeed);
                // Before the first jump, a speed above 500 is taken as a bad reading of earlier
                // points, and the route restarts from this point.
                if (CurrentPlayerSpeed > 500 && !_hasJumpedOut)
                {
                    Logging.Trace("currentSpeed " + CurrentPlayerSpeed + " is too high, guessing there was a problem");
                    _planePositions.Clear();
                    _planePositions.Add(pos);
                }
                _currentPlayerPos = pos;
                _currentPlayerPosTime = TimeGiver.GetNow;
            }
        }

        /// <summary>
        ///     returns a string representation of the current game state
        /// </summary>
        /// <returns></returns>
        public string GetStateString()
        {
            return _simpleState.ToString();
        }

        /// <summary>
        /// return current playerpostion, only used for debug
        /// </summary>
        /// <returns></returns>
        public PointF GetCurrentPlayerPositionForDebug()
        {
            return _currentPlayerPos;
        }

        /// <summary>
        ///     returns the current circle area
        /// </summary>
        /// <returns></returns>
        public Rectangle GetCircleRect()
        {
            return _currentCircle;
        }

        /// <summary>
        /// The start time is backdated by 2 s only on a change from not visible to visible;
        /// repeated true calls keep the first time.
        /// </summary>
        public void SetCircleHasStarted(bool circleHasStarted)
        {

            if (IsCircleVisible != circleHasStarted)
            {
                if (circleHasStarted)
                {
                    _circleStartTime = TimeGiver.GetNow.AddSeconds(-2);
                }
            }

            IsCircleVisible = circleHasStarted;
        }

        /// <summary>
        /// The first true records the jump time and fires the jump event once; the first false
        /// after that marks the landing. Both times come from TimeSinceGameStart, which is 0 when
        /// not Ingame.
        /// </summary>
        public void SetIsJumping(bool isJumping)
        {
            IsJumping = isJumping;
            if (isJumping)
            {
                if (!_hasJumpedOut)
                {
                    _jumpOutTime = TimeSinceGameStart;
                    OnJumpOut();
                }
                _hasJumpedOut = true;

            }
            else
            {
                if (_hasJumpedOut)
                {
                    if (!_hasPlayerLanded)
                    {
                        _hasPlayerLanded = true;
                        _playerLanded = TimeSinceGameStart;
                    }
                }
            }
        }

        private void OnJumpOut()
        {
            SensorAmplitude.PlaneJump();
        }

        /// <summary>
        ///     tries to prevent that the center of the circle on the left lower edge of the map is used
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        public bool IsPossiblePosition(PointF pos)
        {
            // Rejects only points with X of at least 4850 and Y of at most 200.
            return pos.X < 4850 || pos.Y > 200;
        }

        /// <summary>
        ///     sets the current circle position
        /// </summary>
        /// <param name="circlePos"></param>
        public void SetCircle(Rectangle circlePos)
        {
            // A width change above 30% starts a new phase and keeps the old rectangle as
            // _circleBefore. For example, with a current width of 1000, 650 differs by 350 (above
            // 300) and starts a new phase, while 800 only replaces the rectangle.
            if (Math.Abs(_currentCircle.Width - circlePos.Width) > _currentCircle.Width * 0.3f ||
                _currentCircle == Rectangle.Empty)
            {
                int number = CircleTimings.GetWhiteCircleSpawnNumber((int)TimeSinceCircleStart);
                _lastFoundCircle = number;
                _circleBefore = _currentCircle;
            }

            _lastCircleTry = TimeGiver.GetNow;
            _currentCircle = circlePos;
        }
        /// <summary>
        /// calculates if the time gap between the last circle is to high 
        /// </summary>
        /// <returns></returns>
        public bool NextCircleCouldExist()
        {
            int number = CircleTimings.GetWhiteCircleSpawnNumber((int)TimeSinceCircleStart);
            if ((TimeGiver.GetNow - _lastCircleTry).TotalSeconds > 30)
            {
                _lastCircleTry = TimeGiver.GetNow;
                return true;
            }
            return _lastFoundCircle != number;
        }

        /// <summary>
        /// returns the json object for the send json format
        /// </summary>
        /// <returns></returns>
        public JObject BuildStaticStateJson()
        {
            // Coordinates are divided by the map size. A circle's radius is its mean of width and
            // height, halved, so a 400x400 rectangle gives 200 before division.
            JObject json = new JObject {["state"] = _simpleState.ToString()};
            JObject jsonPlayer = new JObject
            {
                ["x"] = _currentPlayerPos.X / PUBGMap.mapSize,
                ["y"] = _currentPlayerPos.Y / PUBGMap.mapSize,
                ["speed"] = CurrentPlayerSpeed / PUBGMap.mapSize,
                ["move"] = GetMoveString()
            };
            json["player"] = jsonPlayer;
            // These times are absolute DateTimes here; MakeRelative replaces them with seconds.
            json["time"] = _lastGameStart;
            JObject jsonCircle = new JObject
            {
                ["time"] = _circleStartTime,
                ["x"] = (_currentCircle.X + _currentCircle.Width/2.0f)/PUBGMap.mapSize,
                ["y"] = (_currentCircle.Y + _currentCircle.Height/2.0f)/PUBGMap.mapSize,
                ["r"] = (_currentCircle.Width + _currentCircle.Height)/2.0f/2.0f/PUBGMap.mapSize
            };

            if (_circleBefore != Rectangle.Empty)
            {
                JObject jsonCircleBefore = new JObject
                {

                    ["x"] = (_circleBefore.X + _circleBefore.Width / 2.0f) / PUBGMap.mapSize,
                    ["y"] = (_circleBefore.Y + _circleBefore.Height / 2.0f) / PUBGMap.mapSize,
                    ["r"] = (_circleBefore.Width + _circleBefore.Height) / 2.0f / 2.0f / PUBGMap.mapSize
                };
                json["circleBefore"] = jsonCircleBefore;
            }
            json["circle"] = jsonCircle;
            // Before any route fit, these fields hold -1 divided by the map size.
            JObject jsonPlaneIdea = new JObject();
            jsonPlaneIdea["sx"] = PlaneStart.X / PUBGMap.mapSize;
            jsonPlaneIdea["sy"] = PlaneStart.Y / PUBGMap.mapSize;
            jsonPlaneIdea["ex"] = PlaneEnd.X / PUBGMap.mapSize;
            jsonPlaneIdea["ey"] = PlaneEnd.Y / PUBGMap.mapSize;
            json["plane"] = jsonPlaneIdea;
            if (_background)
            {
                json["bg"] = true;
            }
            json["method"] = GetPublicCaptureMethod();
            if (ReleaseSettings.SensorVersion > 0)
            {
                json["v"] = ReleaseSettings.SensorVersion;
            }
            // Guards against a null list, which SetMarkers accepts.
            if (_markers != null && _markers.Count > 0)
            {
                JArray markerList = new JArray();
                foreach (MarkerInfo m in _markers)
                {
                    JObject jsonMarker = new JObject
                    {
                        ["id"] = m.Id, ["x"] = m.Position.X / PUBGMap.mapSize,
                        ["y"] = m.Position.Y / PUBGMap.mapSize
                    };
                    markerList.Add(jsonMarker);
                }
                json["markers"] = markerList;
            }
            return json;
        }

        /// <summary>
        /// Perfect capture is never overridden by the full-black flag; each other method goes
        /// through GetFullbackString.
        /// </summary>
        private string GetPublicCaptureMethod()
        {
            switch (SensorSystem.SystemAnalyzer.Method)
            {
                case SensorSystem.ScreenAnalysationMethod.PerfectCapture:
                    return PublicCaptureState.Perfect.ToString();
                case SensorSystem.ScreenAnalysationMethod.NoWindow:
                    return GetFullbackString(PublicCaptureState.Fb1);
                case SensorSystem.ScreenAnalysationMethod.PlaneOnly:
                    return GetFullbackString(PublicCaptureState.Fb2);
                case SensorSystem.ScreenAnalysationMethod.OcrAnalysis:
                    return GetFullbackString(PublicCaptureState.Fb3);
                case SensorSystem.ScreenAnalysationMethod.NotCapturing:
                    return GetFullbackString(PublicCaptureState.NoCapture);
            }

            return PublicCaptureState.Unknown.ToString();
        }

        private string GetFullbackString(PublicCaptureState state)
        {
            if (_fullback)
            {
                return PublicCaptureState.NoCapture.ToString();
            }
            return state.ToString();
        }

        private string GetMoveString()
        {
            if (IsInPlane)
            {
                return "plane";
            }
            if (IsJumping)
            {
                return "jumping";
            }
            return "normal";
        }

        /// <summary>
        ///     makes the json containing the static game state to hold only relative coords, so the server can determine things
        ///     relativ to each other
        /// </summary>
        /// <param name="staticStateJson"></param>
        /// <returns></returns>
        public JObject MakeRelative(JObject staticStateJson)
        {
            staticStateJson["time"] = TimeSinceGameStart;
            if (staticStateJson["circle"] != null)
            {
                staticStateJson["circle"]["time"] = TimeSinceCircleStart;
            }

            return staticStateJson;
        }

        public bool HasPlayerLanded
        {
            get { return _hasPlayerLanded; }
        }

        public PointF GetPlayerPos()
        {
            return _currentPlayerPos;
        }

        public void SetBackground(bool b)
        {
            _background = b;
        }

        /// <summary>
        /// Rounds the scaled position to the nearest whole pixel.
        /// </summary>
        public Point GetPlayerPixelCoord()
        {
            return new Point((int)Math.Round(_currentPlayerPos.X * PUBGMap.CoordToPixelPosition),
                (int)Math.Round(_currentPlayerPos.Y * PUBGMap.CoordToPixelPosition));
        }

        public void AfterTick()
        {
            // Fires on a false-to-true change of IsJumping that happens after landing; _wasJumping
            // holds the previous call's value.
            if (HasPlayerLanded && IsJumping && !_wasJumping && TimeSinceJumpOut >= 0)
            {
                Point playerPixelCoord = GetPlayerPixelCoord();
                SensorNetwork.SendSpwan(playerPixelCoord.X, playerPixelCoord.Y, "car", TimeSinceLand,
                    TimeSinceJumpOut);
            }
            _wasJumping = IsJumping;
            // The fit needs at least two points and gives the line y = a*x + b, with the start at
            // x = 0 and the end at x = mapSize.
            if (_planePositions.Count != _didCalculatePlane && _planePositions.Count >= 2)
            {
                _didCalculatePlane = _planePositions.Count;
                LinearRegression.CalculateRegressionLineAndRemoveBadValues(_planePositions, out double b, out double a);
                PlaneStart = new PointF(0, (float) (0 * a + b));
                PlaneEnd = new PointF(PUBGMap.mapSize, (float) (PUBGMap.mapSize * a + b));


                // An end outside 0..mapSize in y is moved to where the line meets that edge; this
                // is skipped for near-flat slopes (|a| at most 0.001). For example, with a=2 and
                // b=-1000, the start y of -1000 becomes x=500, y=0.
                if (PlaneStart.Y < 0 && Math.Abs(a) > 0.001)
                {
                    PlaneStart = new PointF((float)((0 - b) / a), (0));
                }
                if (PlaneStart.Y > PUBGMap.mapSize && Math.Abs(a) > 0.001)
                {
                    PlaneStart = new PointF((float)((PUBGMap.mapSize - b) / a), (float)PUBGMap.mapSize);
                }


                if (PlaneEnd.Y < 0 && Math.Abs(a) > 0.001)
                {
                    PlaneEnd = new PointF((float)((0 - b) / a), (0));
                }
                if (PlaneEnd.Y > PUBGMap.mapSize && Math.Abs(a) > 0.001)
                {
                    PlaneEnd = new PointF((float)((PUBGMap.mapSize - b) / a), (float)PUBGMap.mapSize);
                }
            }
        }
        /// <summary>
        /// calculates the expected circle size from time, size between 0 and 1
        /// </summary>
        /// <returns></returns>
        public float ExpectedCircleSizeInPercent()
        {
            int size = ExpectedCircleSize();
            if (size == -1) return -1;
            return size / (float)PUBGMap.mapSize;
        }
        /// <summary>
        /// returns which circle phase the game is expecting currently
        /// </summary>
        public int CirclePhase
        {
            get { return CircleTimings.GetWhiteCircleSpawnNumber((int) TimeSinceCircleStart); }
        }
        /// <summary>
        /// returns the expected circle size, compared to total radar size
        /// </summary>
        /// <returns>expected circle size</returns>
        public int ExpectedCircleSize()
        {
            int number = CirclePhase;
            return CircleTimings.GetCircleSize(number);
        }

        public string GetInternGameState()
        {
            return _currentGameState.ToString();
        }

        public void SetMarkers(List<MarkerInfo> markers)
        {
            _markers = markers;
        }

        public bool IsBackground()
        {
            return _background;
        }

        public bool IsFullblack()
        {
            return _fullback;
        }

        public void SetFullBlack(bool b)
        {
            _fullback = b;
        }

        /// <summary>
        /// Full-black flag set by the caller; while true, fallback capture methods report
        /// NoCapture.
        /// </summary>
        private bool _fullback;
        private bool _wasJumping = false;
        /// <summary>
        /// Lifts only GameNotStarted to GameStarted; other states are kept.
        /// </summary>
        public void EnsureGameRunning()
        {
            if (_simpleState == PUBGSimpleGameState.GameNotStarted)
            {
                _simpleState = PUBGSimpleGameState.GameStarted;
            }
        }

        /// <summary>
        /// A phase of 1 or less clears the stored circle, so the next SetCircle call records a new
        /// phase.
        /// </summary>
        public void SetCirclePhaseForTest(int phase)
        {
            if (phase <= 1)
            {
                _lastFoundCircle = -1;
                _currentCircle = Rectangle.Empty;
            }
            SetCircleHasStarted(true);
            // Overwrites the time set by SetCircleHasStarted so that TimeSinceCircleStart equals
            // one second past the start time of the previous phase; clearing _lastCircleTry lets
            // NextCircleCouldExist return true right away.
            _circleStartTime =
                TimeGiver.GetNow.AddSeconds(-(1 + 
                                              CircleTimings.GetStartTimeForPhase(phase - 1)));
            _lastCircleTry = DateTime.MinValue;
        }
    }
}
