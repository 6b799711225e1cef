// Stand-in for the Prime31 Android plug-ins EtceteraAndroid and FlurryAndroid: what the device or the
// Flurry service would get is reported through Device.Show.
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class EtceteraAndroid
{
    public enum ScalingMode { None, AspectFit, Fill, AspectFill }

    public static void showAlert(string title, string message, string positiveButton)
    {
        // This is only reported here; Prime31 shows a native dialog and raises its
        // alert-button-clicked event once the user taps the button.
        Device.Show("alert: " + title + " | " + message + " | " + positiveButton);
    }

    public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML, string attachmentFilePath)
    {
        Device.Show("email: " + toAddress + " | " + subject + " | " + text + " | attachment " + attachmentFilePath
            + (File.Exists(attachmentFilePath) ? "" : " (missing)"));
    }

    public static bool saveImageToGallery(string pathToPhoto, string title)
    {
        bool ok = File.Exists(pathToPhoto);
        Device.Show("gallery: " + title + " | " + pathToPhoto + (ok ? "" : " (missing)"));
        return ok;
    }

    public static void showWebView(string url) { Device.Show("webview: " + url); }

    public static void playMovie(string pathOrUrl, uint bgColor, bool showControls, ScalingMode scalingMode, bool closeOnTouch)
    {
        Device.Show("movie: " + pathOrUrl + " " + scalingMode);
    }
}

public static class FlurryAndroid
{
    public static void onStartSession(string apiKey, bool initializeInAppPurchasing, bool useSsl)
    {
        Device.Show("flurry: session start " + apiKey);
    }

    public static void onEndSession() { Device.Show("flurry: session end"); }

    public static void logEvent(string eventName) { Device.Show("flurry: event " + eventName); }

    public static void logEvent(string eventName, Dictionary<string, string> parameters)
    {
        List<string> kv = new List<string>();
        foreach (KeyValuePair<string, string> p in parameters) kv.Add(p.Key + "=" + p.Value);
        Device.Show("flurry: event " + eventName + " {" + string.Join(",", kv) + "}");
    }
}
