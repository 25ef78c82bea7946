/*
 * Console and diagnostics output helpers. ChangeState prints a named value only when it changes;
 * Info writes to stdout and Error to stderr.
 */
using System;
using System.Collections.Generic;

namespace SensorCore
{
    public static class Logging
    {
        /// <summary>
        /// The last value given for each name, read and written only under the lock in ChangeState.
        /// </summary>
        private static readonly Dictionary<string, string> States = new Dictionary<string, string>();

        /// <summary>
        /// Prints "name: value" only when the value differs from the last one given for that name.
        /// </summary>
        public static void ChangeState(string name, string value)
        {
            lock (States)
            {
                string last;
                // The first value for a name always prints; "found" given twice prints once.
                if (States.TryGetValue(name, out last) && last == value)
                {
                    return;
                }
                States[name] = value;
            }
            // Printing happens outside the lock, so lines from two threads may appear in a
            // different order than their updates.
            Console.WriteLine(name + ": " + value);
        }

        public static void Trace(string message)
        {
            System.Diagnostics.Trace.WriteLine(message);
        }

        public static void Debug(string message)
        {
            // Debug.WriteLine is compiled away in builds without the DEBUG symbol.
            System.Diagnostics.Debug.WriteLine(message);
        }

        public static void Info(string message)
        {
            Console.WriteLine(message);
        }

        public static void Error(string message, Exception exception = null)
        {
            Console.Error.WriteLine(exception == null ? message : message + " " + exception);
        }
    }
}
