using System;
using System.IO;

namespace SensorCore
{
    public static class Directories
    {
        /// <summary>
        /// The program's folder, without a trailing separator.
        /// </summary>
        public static string ProgramData
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); }
        }

        /// <summary>
        /// The per-user folder of the sensor, with a trailing separator; created when missing.
        /// </summary>
        public static string AppData
        {
            get
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "PUBGSensor");
                Directory.CreateDirectory(folder);
                return folder + Path.DirectorySeparatorChar;
            }
        }
    }
}
