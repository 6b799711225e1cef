// Stand-in for the Unity engine: WWW downloads (real HTTP with HttpClient, file:// from disk) and the host map
// (STANDIN_HOSTS) that points the code's media address at this machine.
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    // STANDIN_HOSTS="https://media.example/=http://127.0.0.1:PORT/;..." rewrites URL prefixes, as a hosts file would.
    public static class StandInHosts
    {
        public static string Rewrite(string url)
        {
            string map = Environment.GetEnvironmentVariable("STANDIN_HOSTS");
            if (string.IsNullOrEmpty(map) || url == null) return url;
            foreach (string entry in map.Split(';'))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0) continue;
                string from = entry.Substring(0, eq).Trim(), to = entry.Substring(eq + 1).Trim();
                if (url.StartsWith(from, StringComparison.OrdinalIgnoreCase)) return to + url.Substring(from.Length);
            }
            return url;
        }

        // With no network on the device, a request fails as its host lookup would.
        public static void FailIfOffline(bool offline)
        {
            if (offline) throw new HttpRequestException("Could not resolve host: no network connection");
        }
    }

    public sealed class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Task task;
        byte[] data = new byte[0];
        string err;

        public WWW(string url)
        {
            this.url = url;
            bool offline = Application.internetReachability == NetworkReachability.NotReachable;
            task = Task.Run(() => Fetch(url, offline));
            Player.TrackRequest(task);
        }

        async Task Fetch(string address, bool offline)
        {
            try
            {
                string real = StandInHosts.Rewrite(address);
                if (real.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) { data = File.ReadAllBytes(new Uri(real).LocalPath); return; }
                StandInHosts.FailIfOffline(offline);
                using (HttpResponseMessage resp = await client.GetAsync(real, cancel.Token))
                {
                    if (!resp.IsSuccessStatusCode) { err = (int)resp.StatusCode + " " + resp.ReasonPhrase; return; }
                    data = await resp.Content.ReadAsByteArrayAsync(cancel.Token);
                }
            }
            catch (Exception e) { data = new byte[0]; err = e.Message; }
        }

        public string url { get; private set; }
        public bool isDone { get { return task.IsCompleted; } }
        // As in Unity: empty until done; error waits for the download to finish.
        public byte[] bytes { get { return isDone ? data : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        public string error { get { try { task.Wait(); } catch (Exception) { } return err; } }
        public Texture2D texture { get { Texture2D t = new Texture2D(2, 2); LoadImageIntoTexture(t); return t; } }
        public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }
        public void Dispose() { cancel.Cancel(); }
    }
}
