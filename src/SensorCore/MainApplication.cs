/*
 * Message box helper, and Shutdown, which ends the process with exit code 1.
 */
using System;
using System.Windows.Forms;

namespace SensorCore
{
    public static class MainApplication
    {
        public static void ShowMessageBox(string text)
        {
            MessageBox.Show(text);
        }

        public static void Shutdown()
        {
            Environment.Exit(1);
        }
    }
}
