using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace PUBGSensor.Common.SensorMath
{
    public static class LinearRegression
    {
        /// <summary>
        /// Fits y = a*x + b by least squares, removes from the list the points that lie more than
        /// twice the root mean square distance off that line, and fits the rest again.
        /// </summary>
        public static void CalculateRegressionLineAndRemoveBadValues(List<PointF> points, out double b, out double a)
        {
            CalculateRegressionLine(points, out b, out a);
            var lineB = b;
            var lineA = a;
            var limit = 2 * Math.Sqrt(points.Average(p => Math.Pow(p.Y - (lineA * p.X + lineB), 2)));
            if (points.RemoveAll(p => Math.Abs(p.Y - (lineA * p.X + lineB)) > limit) > 0)
            {
                CalculateRegressionLine(points, out b, out a);
            }
        }

        private static void CalculateRegressionLine(List<PointF> points, out double b, out double a)
        {
            var meanX = points.Average(p => (double) p.X);
            var meanY = points.Average(p => (double) p.Y);
            a = points.Sum(p => (p.X - meanX) * (p.Y - meanY)) / points.Sum(p => (p.X - meanX) * (p.X - meanX));
            b = meanY - a * meanX;
        }
    }
}
