// Stand-in for the servers the game calls, on http://127.0.0.1:PORT/ (PORT: the first argument).
// The game's hosts are pointed here with UNITY_HOST_MAP, e.g.
//   UNITY_HOST_MAP=analytics.example=http://127.0.0.1:PORT,analytics-sandbox.example=http://127.0.0.1:PORT,ab.abtest.example=http://127.0.0.1:PORT,<verifier host>=http://127.0.0.1:PORT
//   POST /                 analytics collector: keeps the event (the JSON body) once by its "id" and answers "ok";
//                          an event sent again (its "ok" was not heard before the app stopped) is not kept twice
//   POST /id-mapping       id-mapping (attribution) endpoint: the same
//   GET  /received         every event kept so far, as a JSON array
//   POST /collector/off    the collector and id-mapping answer 503 "off" (and keep nothing) until POST /collector/on
//   GET  /                 AB-test server ping: answers "ok"
//   POST /abtest           AB-test assignment, body {"user_id": ...}: the first time it sees a user it assigns
//                          a test and a variant and remembers them; answers {"test_key": ..., "variant_key": ...}
//   POST /abtest/status    the user accepted or rejected the variant ({"user_id", "accepted"}): kept, answers "ok"
//   POST /verify           receipt verifier: always refuses, answering
//                          {"verified":false,"type":"REFUSED","message":"..."}
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CityMerge.Servers
{
    public static class StubServers
    {
        static readonly string[] Tests = { "test_1", "test_2" };
        static readonly string[] Variants = { "control", "variant_a", "variant_b" };
        static readonly List<string> received = new List<string>();
        static readonly HashSet<string> receivedIds = new HashSet<string>();
        static readonly Dictionary<string, string[]> assignments = new Dictionary<string, string[]>();
        static readonly Random random = new Random();
        static HttpListener listener;

        public static bool CollectorOn { get; set; } = true;

        public static void Main(string[] args)
        {
            Start(int.Parse(args[0]));
            Console.WriteLine("Servers listening on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public static void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            HttpListener running = listener;
            Task.Run(async () =>
            {
                while (running.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await running.GetContextAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public static void Stop()
        {
            if (listener != null) listener.Close();
            listener = null;
        }

        /// <summary>The events the collector and id-mapping endpoint kept, oldest first.</summary>
        public static List<string> Received()
        {
            lock (received) return received.ToList();
        }

        static void Handle(HttpListenerContext context)
        {
            try { Answer(context); }
            catch (Exception)
            {
                context.Response.StatusCode = 400;
                context.Response.Close();
            }
        }

        static void Answer(HttpListenerContext context)
        {
            string method = context.Request.HttpMethod;
            string path = context.Request.Url.AbsolutePath.Trim('/');
            string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string answer = "ok";
            int status = 200;

            if (method == "POST" && (path == "" || path == "id-mapping"))
            {
                if (CollectorOn)
                {
                    string id = JsonDocument.Parse(body).RootElement.GetProperty("id").GetString();
                    lock (received) if (receivedIds.Add(id)) received.Add(body);
                }
                else
                {
                    status = 503;
                    answer = "off";
                }
            }
            else if (method == "GET" && path == "received")
                answer = "[" + string.Join(",", Received()) + "]";
            else if (method == "POST" && (path == "collector/on" || path == "collector/off"))
                CollectorOn = path == "collector/on";
            else if (method == "GET" && path == "") { }
            else if (method == "POST" && path == "abtest")
            {
                string[] assignment = Assignment(body);
                answer = JsonSerializer.Serialize(new Dictionary<string, string> { { "test_key", assignment[0] }, { "variant_key", assignment[1] } });
            }
            else if (method == "POST" && path == "abtest/status")
                Assignment(body)[2] = JsonDocument.Parse(body).RootElement.GetProperty("accepted").GetBoolean() ? "accepted" : "rejected";
            else if (method == "POST" && path == "verify")
                answer = JsonSerializer.Serialize(new { verified = false, type = "REFUSED", message = "The receipt could not be verified." });
            else
            {
                status = 404;
                answer = "not found";
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        /// <summary>The user's test, variant and status; made at random the first time the user asks.</summary>
        static string[] Assignment(string body)
        {
            string user = JsonDocument.Parse(body).RootElement.GetProperty("user_id").GetString() ?? "";
            lock (assignments)
            {
                if (!assignments.TryGetValue(user, out string[] assignment))
                    assignments[user] = assignment = new[] { Tests[random.Next(Tests.Length)], Variants[random.Next(Variants.Length)], "assigned" };
                return assignment;
            }
        }
    }
}
