/*
 * Decides two screen states by counting matching pixels in fixed regions through the shared
 * SimpleShapeAnalyzer. HasCircleStarted scans a band above and left of the map rectangle.
 * IsJumping scans the lower-left corner of the whole frame.
 */
using System.Drawing;
using PUBGSensor.MapLocation;
using PUBGSensor.PUBG.Ingame.Analysis.dto;
using SensorShared.Analyzer;

namespace PUBGSensor.PUBG.Ingame.Analysis
{
    public class MapCircleAndFlightAnalysis
    {
        public static bool HasCircleStarted(Rectangle mapPosition, SimpleShapeAnalyzer simpleShapeAnalyzer)
        {
            // The threshold grows with map height: at height 1000, size is 29, 29*29 is 841, and
            // 80% of that truncates to 672 pixels.
            float size = mapPosition.Height * 0.029f;
            float rad = size * size;
            rad = rad * 0.8f;
            SimpleColorTester tester = new SimpleColorTester(0, 30, 70, 130, 190, 256);

            // The region spans X-5% to X+20% of the width and Y-20% to Y-5% of the height, so it
            // lies above the map's top edge.
            return simpleShapeAnalyzer.Analyzer.CountColor((int) (mapPosition.X - mapPosition.Width*0.05f),
                       (int) (mapPosition.X + mapPosition.Width*0.2f),

                       (int) (mapPosition.Y - mapPosition.Height*0.2f),
                       (int) (mapPosition.Y - mapPosition.Height*0.05f),
                       tester, (int)rad);
        }
        
        public static bool IsJumping(SimpleShapeAnalyzer simpleShapeAnalyzer)
        {
            SimpleColorTester tester = new SimpleColorTester(250, 256
                , 250, 256, 250,256
                );

            int endx = simpleShapeAnalyzer.Analyzer.Width;
            int endy = simpleShapeAnalyzer.Analyzer.Height;
            // The region spans x 10 to 10% of the width and the bottom tenth of the frame, with a
            // fixed threshold of 40.
            return simpleShapeAnalyzer.Analyzer.CountColor(10,
                (int) (endx*0.1f),
                (int) (endy*0.9f),
                endy - 1,
                tester, 40);
        }
    }
}
