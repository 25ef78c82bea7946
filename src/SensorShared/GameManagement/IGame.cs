using System.Drawing;
using Newtonsoft.Json.Linq;

namespace SensorShared.GameManagement
{
    /// <summary>
    /// What the host calls on a game sensor.
    /// </summary>
    public interface IGame
    {
        string ProcessName { get; }
        bool IsRunning { get; set; }
        void OnInit();
        void OnSensorActivated();
        void OnGameStart();
        void OnGameEnd();
        bool DoTick(Bitmap bitmap, bool didFindWindow);
        void OnTestControl(string type, JObject json);
        string GetFullDebugString();
    }
}
