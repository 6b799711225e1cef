// Stand-in for the app's backend/media server: serves a folder over plain HTTP GET on 127.0.0.1.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class MediaServer
{
    private HttpListener listener;
    private readonly string root;
    private readonly bool log;

    public int Port { get; private set; }
    public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }

    private MediaServer(string folder, bool log)
    {
        root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        this.log = log;
    }

    /// <summary>Serves folder on 127.0.0.1:port; port 0 picks a free one.</summary>
    public static MediaServer Start(string folder, int port) { return Start(folder, port, false); }

    internal static MediaServer Start(string folder, int port, bool log)
    {
        MediaServer server = new MediaServer(folder, log);
        for (int attempt = 0; ; attempt++)
        {
            server.Port = port != 0 ? port : FreePort();
            server.listener = new HttpListener();
            server.listener.Prefixes.Add(server.BaseUrl);
            try { server.listener.Start(); break; }
            catch (HttpListenerException) { if (port != 0 || attempt >= 10) throw; }
        }
        Thread thread = new Thread(server.Loop) { IsBackground = true, Name = "MediaServer" };
        thread.Start();
        return server;
    }

    public void Stop()
    {
        listener.Close();
    }

    private static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private void Loop()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (Exception) { return; } // stopped
            ThreadPool.QueueUserWorkItem(_ => Serve(context));
        }
    }

    private void Serve(HttpListenerContext context)
    {
        HttpListenerResponse response = context.Response;
        try
        {
            response.StatusCode = Answer(context.Request, response);
            if (log) Console.WriteLine(context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + response.StatusCode);
        }
        catch (Exception e)
        {
            if (log) Console.WriteLine("error " + context.Request.Url.AbsolutePath + ": " + e.Message);
        }
        finally
        {
            try { response.Close(); } catch (Exception) { }
        }
    }

    /// <summary>Writes the body for a 200 and returns the status code.</summary>
    private int Answer(HttpListenerRequest request, HttpListenerResponse response)
    {
        if (request.HttpMethod != "GET")
            return 405;
        string path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/')));
        if (!path.StartsWith(root, StringComparison.Ordinal) || !File.Exists(path))
            return 404;

        DateTime modified = File.GetLastWriteTimeUtc(path);
        modified = new DateTime(modified.Ticks - modified.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        response.Headers["Last-Modified"] = modified.ToString("R", CultureInfo.InvariantCulture);
        DateTime since;
        string ifModifiedSince = request.Headers["If-Modified-Since"];
        if (ifModifiedSince != null && DateTime.TryParseExact(ifModifiedSince, "R", CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since) && modified <= since)
            return 304;

        string name = path;
        if (name.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
        {
            name = name.Substring(0, name.Length - 3);
            response.Headers["Content-Encoding"] = "gzip";
        }
        response.ContentType = ContentType(Path.GetExtension(name).ToLowerInvariant());
        byte[] body = File.ReadAllBytes(path);
        response.StatusCode = 200;
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        return 200;
    }

    private static string ContentType(string extension)
    {
        switch (extension)
        {
            case ".json": return "application/json";
            case ".html": return "text/html; charset=utf-8";
            case ".png": return "image/png";
            case ".jpg": return "image/jpeg";
            case ".zip": return "application/zip";
            case ".txt": return "text/plain; charset=utf-8";
            default: return "application/octet-stream";
        }
    }
}
