using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SensorCore;

namespace PUBGSensor.Tests
{
    /// <summary>
    /// Starts the sensor as the program does in recorded-game mode, on map data built from the
    /// drawn map with the start's map command.
    /// </summary>
    public static class Sensor
    {
        private static readonly Lazy<bool> MapData = new Lazy<bool>(() =>
        {
            var map = Path.Combine(Path.GetTempPath(), "sensor-test-map.png");
            var palette = Path.Combine(Path.GetTempPath(), "sensor-test-palette.png");
            using (var image = Frames.MapImage()) image.Save(map, ImageFormat.Png);
            using (var image = Frames.PaletteImage()) image.Save(palette, ImageFormat.Png);
            var data = Path.Combine(Directories.ProgramData, "data");
            File.Delete(Directories.AppData + "result1.png");
            Program.Main(new[] {"map", map, palette, Path.Combine(data, "map.data"), Path.Combine(data, "map.dat2")});
            File.Copy(Path.Combine(data, "map.data"), Path.Combine(data, "map2.data"), true);
            return true;
        });

        public static PUBGSensorMain Start()
        {
            if (!MapData.Value) throw new InvalidOperationException();
            DebugSettings.IsFakeGame = true;
            DebugSettings.FakeMode = true;
            TimeGiver.FakeNow = DateTime.Now;
            var sensor = new PUBGSensorMain();
            sensor.OnInit();
            return sensor;
        }

        /// <summary>
        /// Moves the clock on by the seconds and hands the frame to the sensor.
        /// </summary>
        public static void Tick(this PUBGSensorMain sensor, Bitmap frame, double seconds = 1)
        {
            TimeGiver.FakeNow = TimeGiver.FakeNow.Value.AddSeconds(seconds);
            using (frame) sensor.DoTick(frame, true);
        }
    }
}
