// A plain stand-in for the log service that Log posts warnings, errors and exceptions to: an HTTP
// listener on loopback that keeps every report it receives (Received: the query's type and the
// body as sent) and prints one line per report.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class LogListener : LoopbackServer
    {
        public class Report
        {
            public string Type;     // the URL's type=... (Warning, Error, Exception, Assert)
            public string Body;     // the JSON entry Log sent
        }

        readonly List<Report> received = new List<Report>();

        // The reports so far, oldest first (a copy: the listener adds from its own thread).
        public IReadOnlyList<Report> Received
        {
            get { lock (received) return received.ToArray(); }
        }

        protected override void Handle(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var report = new Report { Type = context.Request.QueryString["type"], Body = body };
            lock (received)
                received.Add(report);
            string text = body;
            try
            {
                text = JObject.Parse(body).Value<string>("entry") ?? body;
            }
            catch (Exception)
            {
            }
            var line = text.Split('\n')[0];
            Console.WriteLine($"[log service] {report.Type}: {(line.Length > 200 ? line.Substring(0, 200) + "..." : line)}");
            Answer(context, 200, null);
        }
    }
}
