using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace RentaZo.Tests
{
    /// <summary>
    /// Config reads media_creator.json from the working folder at first use, and the downloaders
    /// write below it, so the tests that touch them run one after another from the test folder.
    /// </summary>
    [CollectionDefinition("working folder")]
    public class WorkingFolder : ICollectionFixture<WorkingFolder.Fixture>
    {
        public class Fixture
        {
            public Fixture()
            {
                Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            }
        }
    }

    public enum Reply { Whole, NotFound, StopHalfway, IgnoreRange }

    /// <summary>
    /// Serves bytes on 127.0.0.1, answers a Range request with 206 unless told to ignore it, and
    /// keeps "path range" of each request in order.
    /// </summary>
    public sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, KeyValuePair<byte[], Reply>> routes = new Dictionary<string, KeyValuePair<byte[], Reply>>();
        public readonly List<string> Requests = new List<string>();
        public readonly string Prefix;

        public LocalServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Prefix = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Prefix);
            listener.Start();
            Task.Run(() => serve());
        }

        public void Add(string path, byte[] body, Reply reply = Reply.Whole)
        {
            routes[path] = new KeyValuePair<byte[], Reply>(body, reply);
        }

        private void serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                answer(context);
            }
        }

        private void answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string range = context.Request.Headers["Range"];
            lock (Requests)
            {
                Requests.Add(path + " " + range);
            }
            HttpListenerResponse response = context.Response;
            if (!routes.TryGetValue(path, out var route) || route.Value == Reply.NotFound)
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }
            byte[] body = route.Key;
            int start = 0;
            if (range != null && route.Value != Reply.IgnoreRange)
            {
                start = int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                response.StatusCode = 206;
                response.AddHeader("Content-Range", "bytes " + start + "-" + (body.Length - 1) + "/" + body.Length);
            }
            // A mirror that stops halfway ends its answer after half of what was asked.
            int length = route.Value == Reply.StopHalfway ? (body.Length - start) / 2 : body.Length - start;
            response.ContentLength64 = length;
            response.OutputStream.Write(body, start, length);
            response.Close();
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
