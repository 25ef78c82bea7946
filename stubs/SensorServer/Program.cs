// Stand-in for the sensor's web server: listens on SENSOR_SERVER (default http://localhost:8080/),
// prints each request's method, path and body, and answers 200.
using System;
using System.IO;
using System.Net;

namespace SensorServer
{
    public static class Program
    {
        public static void Main()
        {
            var prefix = Environment.GetEnvironmentVariable("SENSOR_SERVER") ?? "http://localhost:8080/";
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix.EndsWith("/") ? prefix : prefix + "/");
            listener.Start();
            Console.WriteLine("listening on " + prefix);
            while (true)
            {
                var context = listener.GetContext();
                string body;
                using (var reader = new StreamReader(context.Request.InputStream))
                {
                    body = reader.ReadToEnd();
                }
                Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + body);
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        }
    }
}
