/*
 * Drives PUBGIngameStateManager directly. StartMatch enters a match as LoadingStart, then Ingame.
 * Each Position call moves the clock on, sets a position in map units and ends the tick. The tests
 * check the fitted plane path, the move states and spawn report around a jump, how far-off
 * readings are dropped, and the circle phase timing.
 */
using System;
using System.Drawing;
using Newtonsoft.Json.Linq;
using PUBGSensor.PUBG.Ingame;
using SensorCore;
using Xunit;

namespace PUBGSensor.Tests
{
    public class IngameStateManagerTests
    {
        private static PUBGIngameStateManager StartMatch()
        {
            // IsFakeGame and FakeNow are set before the manager is built, so its times come from
            // the clock the tests move.
            DebugSettings.IsFakeGame = true;
            TimeGiver.FakeNow = DateTime.Now;
            var manager = new PUBGIngameStateManager();
            manager.SetState(PUBGGameState.LoadingStart);
            manager.SetState(PUBGGameState.Ingame);
            return manager;
        }

        private static void Position(PUBGIngameStateManager manager, double seconds, float x, float y)
        {
            // FakeNow.Value needs the value that StartMatch set.
            TimeGiver.FakeNow = TimeGiver.FakeNow.Value.AddSeconds(seconds);
            manager.SetPlayerPosition(new PointF(x, y));
            manager.AfterTick();
        }

        private static string Move(PUBGIngameStateManager manager)
        {
            return (string) manager.BuildStaticStateJson()["player"]["move"];
        }

        [Fact]
        public void PlanePathJumpLandingAndCarSpawn()
        {
            using (var server = new TestServer())
            {
                var manager = StartMatch();
                // Eight readings, 10 seconds apart, lie along y = 0.5x + 1000 for x from 800 to
                // 3600, with the fifth (x 2400) lifted 900 off the line. The expected ends are
                // that line at x 0 and x 5184: (0, 1000) and (5184, 0.5 * 5184 + 1000 = 3592),
                // each within 5 units.
                for (var i = 0; i < 8; i++)
                {
                    var x = 800 + i * 400;
                    Position(manager, 10, x, 0.5f * x + 1000 + (i == 4 ? 900 : 0));
                }
                Assert.Equal("plane", Move(manager));
                Assert.Equal(new PointF(0, 1000), manager.PlaneStart, new PointComparer());
                Assert.Equal(new PointF(5184, 3592), manager.PlaneEnd, new PointComparer());

                // The first jump and landing expect "jumping", then "normal", and no spawn post.
                manager.SetIsJumping(true);
                Position(manager, 10, 4000, 3000);
                Assert.Equal("jumping", Move(manager));
                manager.SetIsJumping(false);
                Position(manager, 10, 4005, 3000);
                Assert.Equal("normal", Move(manager));
                Assert.Null(server.Next("spawn", 500));

                // A second jump, 10 seconds later, expects a spawn post of type car with land 20
                // and jump 30.
                manager.SetIsJumping(true);
                Position(manager, 10, 4010, 3000);
                var spawn = JObject.Parse(server.Next("spawn"));
                Assert.Equal("car", (string) spawn["type"]);
                Assert.Equal(20f, (float) spawn["land"]);
                Assert.Equal(30f, (float) spawn["jump"]);
            }
        }

        [Fact]
        public void BadReadingIsDroppedUntilTwentySecondsHavePassed()
        {
            var manager = StartMatch();
            // Readings come 1 second apart. A 30-unit move is taken, but the 2970-unit jump to
            // 4000 is dropped, and it is still dropped 11 seconds after the last accepted reading;
            // at 21 seconds it is taken.
            manager.SetCircleHasStarted(true);
            Position(manager, 1, 1000, 1000);
            Position(manager, 1, 1030, 1000);
            Assert.Equal(new PointF(1030, 1000), manager.GetPlayerPos());
            Position(manager, 1, 4000, 1000);
            Position(manager, 10, 4000, 1000);
            Assert.Equal(new PointF(1030, 1000), manager.GetPlayerPos());
            Position(manager, 10, 4000, 1000);
            Assert.Equal(new PointF(4000, 1000), manager.GetPlayerPos());
        }

        [Fact]
        public void SpeedAbove500InThePlaneRestartsThePlanePath()
        {
            var manager = StartMatch();
            // Three readings, 1000 units and 10 seconds apart, keep the path at y 1000. The jump
            // to (1000, 3000) is about 2828 units in 1 second, so the path restarts from it. With
            // (2000, 3500) the new slope is 0.5, giving y 2500 at x 0 and 2500 + 0.5 * 5184 = 5092
            // at x 5184.
            Position(manager, 10, 1000, 1000);
            Position(manager, 10, 2000, 1000);
            Position(manager, 10, 3000, 1000);
            Assert.Equal(1000, manager.PlaneEnd.Y, 1.0);
            Position(manager, 1, 1000, 3000);
            Position(manager, 10, 2000, 3500);
            Assert.Equal(2500, manager.PlaneStart.Y, 1.0);
            Assert.Equal(5092, manager.PlaneEnd.Y, 1.0);
        }

        [Fact]
        public void CirclePhaseDisplayTimeAndExpectedSizeFollowTheClock()
        {
            var manager = StartMatch();
            // The phase is -1 before the circle starts. Right after it starts, the phase is 1 and
            // the display is 0:-1. After 650 more seconds, the phase is 2, the display is 2:28 and
            // the size is 960 / 5184.
            Assert.Equal(-1, manager.CirclePhase);
            manager.SetCircleHasStarted(true);
            Assert.Equal(1, manager.CirclePhase);
            Assert.Equal("0:-1", manager.CircleDisplayTime);
            TimeGiver.FakeNow = TimeGiver.FakeNow.Value.AddSeconds(650);
            Assert.Equal(2, manager.CirclePhase);
            Assert.Equal("2:28", manager.CircleDisplayTime);
            Assert.Equal(960 / 5184f, manager.ExpectedCircleSizeInPercent());
        }

        private class PointComparer : System.Collections.Generic.IEqualityComparer<PointF>
        {
            public bool Equals(PointF a, PointF b)
            {
                // Two points count as equal when they are within 5 units on each axis. The hash is
                // 0 for every point, so no two points are told apart by hash.
                return Math.Abs(a.X - b.X) < 5 && Math.Abs(a.Y - b.Y) < 5;
            }

            public int GetHashCode(PointF p)
            {
                return 0;
            }
        }
    }
}
