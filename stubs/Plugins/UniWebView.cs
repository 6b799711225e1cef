// Stand-in for UniWebView: loads (checks) the file:// page, shows and hides it; no JavaScript runs. The page's
// part comes from device input: StandInPageMessage (a message the page sends) and StandInQueueJson (JSON that
// window.WebViewJsBridge._fetchQueue() answers with).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public struct UniWebViewEdgeInsets
{
    public int top, left, bottom, right;
    public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight) { top = aTop; left = aLeft; bottom = aBottom; right = aRight; }
}

public struct UniWebViewMessage
{
    public string rawMessage, scheme, path;
    public Dictionary<string, string> args;

    // "uniwebview://path?k=v&k2=v2", or a bare "path?k=v".
    public UniWebViewMessage(string raw)
    {
        rawMessage = raw;
        int s = raw.IndexOf("://", StringComparison.Ordinal);
        scheme = s >= 0 ? raw.Substring(0, s) : "uniwebview";
        string rest = s >= 0 ? raw.Substring(s + 3) : raw;
        int q = rest.IndexOf('?');
        path = Uri.UnescapeDataString(q >= 0 ? rest.Substring(0, q) : rest);
        args = new Dictionary<string, string>();
        if (q < 0) return;
        foreach (string pair in rest.Substring(q + 1).Split('&'))
        {
            if (pair.Length == 0) continue;
            int eq = pair.IndexOf('=');
            string k = Uri.UnescapeDataString(eq >= 0 ? pair.Substring(0, eq) : pair);
            args[k] = eq >= 0 ? Uri.UnescapeDataString(pair.Substring(eq + 1)) : "";
        }
    }
}

public class UniWebView : MonoBehaviour
{
    public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
    public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);
    public event ReceivedMessageDelegate OnReceivedMessage;
    public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;

    public string url;
    public UniWebViewEdgeInsets insets;
    bool shown, pageFound;
    readonly List<string> results = new List<string>();
    static readonly List<string> queue = new List<string>();

    public void Load() { Load(url); }

    public void Load(string aUrl)
    {
        url = aUrl;
        pageFound = true;
        queue.Clear(); // a new page starts with an empty queue
        if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
        {
            string file = url.Substring(7);
            int cut = file.IndexOfAny(new[] { '#', '?' });
            pageFound = File.Exists(cut >= 0 ? file.Substring(0, cut) : file);
            if (!pageFound) Debug.LogError("UniWebView: page not found: " + url);
        }
    }

    public void Show() { shown = true; }
    public void Hide() { shown = false; }

    // Only the bridge's queue fetch is answered (next frame); no other script is run.
    public void EvaluatingJavaScript(string javaScript)
    {
        if (javaScript.Trim().TrimEnd(';') != "window.WebViewJsBridge._fetchQueue()")
        {
            Debug.Log("UniWebView stand-in runs no JavaScript: " + javaScript);
            return;
        }
        results.Add(queue.Count == 1 ? queue[0] : "[" + string.Join(",", queue) + "]");
        queue.Clear();
    }

    void Update()
    {
        if (results.Count == 0) return;
        string[] done = results.ToArray();
        results.Clear();
        foreach (string r in done) if (OnEvalJavaScriptFinished != null) OnEvalJavaScriptFinished(this, r);
    }

    public override string StandInState()
    {
        return "webview " + url + (shown ? " shown" : " hidden") + (pageFound ? "" : " (page not found)");
    }

    // The page queues a JSON action for the app, then asks to be fetched (sends "fetch_queue_message").
    public static void StandInQueueJson(string json)
    {
        queue.Add(json);
        StandInPageMessage("fetch_queue_message");
    }

    // The page shown sends a message, e.g. "close", "webviewopened", "fetch_queue_message", "uniwebview://close?a=b".
    public static void StandInPageMessage(string message)
    {
        foreach (UniWebView w in FindObjectsOfType(typeof(UniWebView)))
            if (w.shown && w.OnReceivedMessage != null) w.OnReceivedMessage(w, new UniWebViewMessage(message));
    }
}
