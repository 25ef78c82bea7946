/*
 * Checks the map data that the program's map command builds from the drawn map. Loading and saving
 * it must give the same bytes, and reading the grid labels must keep each label's best letter,
 * number and coordinate.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PUBGSensor.MapLocation;
using SensorCore;
using Xunit;

namespace PUBGSensor.Tests
{
    public class MapTests
    {
        [Fact]
        public void MapDataSavedAndLoadedBackIsTheSame()
        {
            // Sensor.Start builds the data once and deletes result1.png beforehand, so the file
            // existing shows that this run wrote it.
            Sensor.Start();
            Assert.True(File.Exists(Directories.AppData + "result1.png"));
            var data = Path.Combine(Directories.ProgramData, "data");
            var map = new PUBGMap();
            map.LoadMapFromData(Path.Combine(data, "map.data"), Path.Combine(data, "map.dat2"));
            var copy = Path.Combine(Path.GetTempPath(), "sensor-test-copy");
            // The saved .data must equal the loaded file byte for byte, and the .dat2 must equal
            // PixelColors. MapColors must hold exactly 16 distinct values, as many as the palette
            // has.
            map.SaveMapToData(copy + ".data", copy + ".dat2");
            Assert.Equal(File.ReadAllBytes(Path.Combine(data, "map.data")), File.ReadAllBytes(copy + ".data"));
            Assert.Equal(map.PixelColors, File.ReadAllBytes(copy + ".dat2"));
            Assert.Equal(16, map.MapColors.Cast<int>().Distinct().Count());
        }

        private static MapTextEntry Label(char letter, float letterScore, char number, float numberScore)
        {
            return new MapTextEntry
            {
                Letters = new Dictionary<char, float> {{letter, letterScore}, {'Z', 0.3f}},
                Numbers = new Dictionary<char, float> {{number, numberScore}, {'8', 0.2f}}
            };
        }

        [Fact]
        public void GridLabelsKeepTheirBestLetterNumberAndCoordinate()
        {
            var texts = new MapTextContainer();
            // The first two X labels are expected to keep C with their own number. The third,
            // whose number 6 scores 0.5, is expected to keep no letter, number or coordinate ("
            // -1:-1"). The Y labels are expected as J2:12 and J3:13.
            texts.XEntries.AddRange(new[] {Label('C', 0.9f, '4', 0.8f), Label('C', 0.7f, '5', 0.9f), Label('C', 0.9f, '6', 0.5f)});
            texts.YEntries.AddRange(new[] {Label('J', 0.8f, '2', 0.9f), Label('J', 0.9f, '3', 0.7f)});
            new MapLocationFinder().AnylyzeParsedTexts(texts);
            Assert.Equal(new[] {"C4:24", "C5:25", " -1:-1"}, texts.XEntries.Select(e => e.BestPosChar + "" + e.BestPosNumber + ":" + e.BestCoord));
            Assert.Equal(new[] {"J2:12", "J3:13"}, texts.YEntries.Select(e => e.BestPosChar + "" + e.BestPosNumber + ":" + e.BestCoord));
        }
    }
}
