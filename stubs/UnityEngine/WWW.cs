// Stand-in for Unity's WWW class, over HttpClient; not the real engine.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// A GET (or a POST of postData) started at construction; yieldable in a coroutine until isDone.
    /// UNITY_HOST_MAP ("host=http://127.0.0.1:PORT,...") sends a URL whose host is listed to that base instead.
    /// </summary>
    public class WWW : IDisposable
    {
        /// <summary>
        /// Unlike Unity's WWW, which has no time limit of its own, every request here shares one
        /// client that gives up after 30 seconds and then reports the timeout message through
        /// error.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        volatile bool done;
        string failure;
        byte[] body = new byte[0];

        public WWW(string url) : this(url, null) { }

        public WWW(string url, byte[] postData)
        {
            Task request = Send(MapHost(url), postData);
            lock (Engine.pendingRequests) Engine.pendingRequests.Add(request);
        }

        public bool isDone { get { return done; } }
        /// <summary>
        /// Unlike Unity's WWW, whose progress rises during the download, this stub reports only 0
        /// until the request ends and 1 after it.
        /// </summary>
        public float progress { get { return done ? 1f : 0f; } }
        public string error { get { return done ? failure : null; } }
        public string text { get { return done ? Encoding.UTF8.GetString(body) : ""; } }
        public Dictionary<string, string> responseHeaders { get { return done ? headers : new Dictionary<string, string>(); } }

        public void Dispose() { cancel.Cancel(); }

        async Task Send(string target, byte[] postData)
        {
            try
            {
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    // Every POST is labelled application/json here, while Unity's WWW labels a
                    // plain byte[] body as form-urlencoded.
                    request.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                }
                using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token).ConfigureAwait(false))
                {
                    body = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                    headers["STATUS"] = "HTTP/" + response.Version.Major + "." + response.Version.Minor + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) headers[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                failure = e.Message;
            }
            finally
            {
                done = true;
            }
        }

        static string MapHost(string url)
        {
            string map = Environment.GetEnvironmentVariable("UNITY_HOST_MAP");
            if (string.IsNullOrEmpty(map) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) return url;
            foreach (string entry in map.Split(','))
            {
                int eq = entry.IndexOf('=');
                if (eq > 0 && string.Equals(entry.Substring(0, eq).Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                    return entry.Substring(eq + 1).Trim().TrimEnd('/') + uri.PathAndQuery;
            }
            return url;
        }
    }
}
