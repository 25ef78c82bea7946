using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace PUBGSensor.Tests
{
    /// <summary>
    /// The test's own web server on a free localhost port, named to the sensor by SENSOR_SERVER; it
    /// keeps each request's path and body.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly BlockingCollection<Tuple<string, string>> _requests = new BlockingCollection<Tuple<string, string>>();

        public TestServer()
        {
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            var prefix = "http://localhost:" + ((IPEndPoint) tcp.LocalEndpoint).Port + "/";
            tcp.Stop();
            _listener.Prefixes.Add(prefix);
            _listener.Start();
            Environment.SetEnvironmentVariable("SENSOR_SERVER", prefix);
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        var context = _listener.GetContext();
                        using (var reader = new StreamReader(context.Request.InputStream))
                            _requests.Add(Tuple.Create(context.Request.Url.AbsolutePath.TrimStart('/'), reader.ReadToEnd()));
                        context.Response.Close();
                    }
                }
                catch (Exception)
                {
                    // the listener was closed
                }
            });
        }

        /// <summary>
        /// The body of the next request to the path, or null when none comes in time.
        /// </summary>
        public string Next(string path, int timeoutMs = 10000)
        {
            Tuple<string, string> request;
            while (_requests.TryTake(out request, timeoutMs))
            {
                if (request.Item1 == path) return request.Item2;
            }
            return null;
        }

        public void Dispose()
        {
            _listener.Close();
            Environment.SetEnvironmentVariable("SENSOR_SERVER", null);
        }
    }
}
