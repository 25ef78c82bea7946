using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SensorCore;

namespace PUBGSensor.net
{
    /// <summary>
    /// Talks to the sensor's web server, named by the setting SENSOR_SERVER.
    /// </summary>
    public static class SensorNetwork
    {
        private static readonly HttpClient Client = new HttpClient();

        private static string Server
        {
            get
            {
                var server = Environment.GetEnvironmentVariable("SENSOR_SERVER") ?? "http://localhost:8080/";
                return server.EndsWith("/") ? server : server + "/";
            }
        }

        /// <summary>
        /// Wraps a state report as {"live":{"state":..., "temp":"the report as a JSON string"}}.
        /// </summary>
        public static JObject GetFullLiveJson(JObject state)
        {
            return new JObject
            {
                ["live"] = new JObject
                {
                    ["state"] = state["state"],
                    ["temp"] = state.ToString(Formatting.None)
                }
            };
        }

        /// <summary>
        /// Sends the live state without waiting for the answer; a failure is only logged.
        /// </summary>
        public static void SendInfo(JObject json)
        {
            Post("live", new StringContent(json.ToString(Formatting.None), Encoding.UTF8, "application/json"));
        }

        /// <summary>
        /// Uploads a compressed replay; true when the server took it.
        /// </summary>
        public static async Task<bool> SendReplayData(byte[] bytes)
        {
            try
            {
                var response = await Client.PostAsync(Server + "replay", new ByteArrayContent(bytes));
                return response.IsSuccessStatusCode;
            }
            catch (HttpRequestException e)
            {
                Logging.Error("could not send replay: " + e.GetBaseException().Message);
                return false;
            }
        }

        public static void SendSpwan(int x, int y, string type, float land, float jump)
        {
            var json = new JObject {["x"] = x, ["y"] = y, ["type"] = type, ["land"] = land, ["jump"] = jump};
            Post("spawn", new StringContent(json.ToString(Formatting.None), Encoding.UTF8, "application/json"));
        }

        private static void Post(string path, HttpContent content)
        {
            Client.PostAsync(Server + path, content).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    Logging.Error("could not send " + path + ": " + task.Exception.GetBaseException().Message);
                }
                else if (!task.Result.IsSuccessStatusCode)
                {
                    Logging.Error("could not send " + path + ": " + task.Result.StatusCode);
                }
            });
        }
    }
}
