// Stand-in for UnityHTTP (HTTP.Request): real requests with HttpClient, URL prefixes rewritten by the
// engine's host map, gzip, headers and status; a failed request keeps a response object and sets exception.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace HTTP
{
    public class Headers
    {
        readonly List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
        internal IEnumerable<KeyValuePair<string, string>> All { get { return list; } }

        public void Add(string name, string value) { list.Add(new KeyValuePair<string, string>(name, value)); }

        // The last value of the header, "" when absent.
        public string Get(string name)
        {
            string v = "";
            foreach (KeyValuePair<string, string> h in list)
                if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) v = h.Value;
            return v;
        }
    }

    public class Response
    {
        public int status;
        public Headers headers = new Headers();
        public byte[] Bytes = new byte[0];
        public string Text { get { return Encoding.UTF8.GetString(Bytes); } }
    }

    public class Request
    {
        static readonly HttpClient plain = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static readonly HttpClient gzip = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip }) { Timeout = TimeSpan.FromSeconds(30) };

        public string method;
        public string uri;
        public Headers headers = new Headers();
        public bool acceptGzip = true;
        public Response response;
        public Exception exception;
        volatile bool done;
        public bool isDone { get { return done; } }

        public Request(string method, string uri) { this.method = method; this.uri = uri; }

        public void Send()
        {
            bool offline = Application.internetReachability == NetworkReachability.NotReachable;
            string real = StandInHosts.Rewrite(uri);
            Player.TrackRequest(Task.Run(() => Fetch(real, offline)));
        }

        async Task Fetch(string real, bool offline)
        {
            Response r = new Response();
            try
            {
                StandInHosts.FailIfOffline(offline);
                using (HttpRequestMessage req = new HttpRequestMessage(new HttpMethod(method), real))
                {
                    foreach (KeyValuePair<string, string> h in headers.All) req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using (HttpResponseMessage resp = await (acceptGzip ? gzip : plain).SendAsync(req))
                    {
                        r.status = (int)resp.StatusCode;
                        foreach (var h in resp.Headers) foreach (string v in h.Value) r.headers.Add(h.Key, v);
                        foreach (var h in resp.Content.Headers) foreach (string v in h.Value) r.headers.Add(h.Key, v);
                        r.Bytes = await resp.Content.ReadAsByteArrayAsync();
                    }
                }
            }
            catch (Exception e) { exception = e; }
            response = r;
            done = true;
        }
    }
}
