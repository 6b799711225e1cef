// Stand-in for the EasyAnalytics (Google Analytics) plug-in: what the service would get is reported through
// Device.Show.
using UnityEngine;

public class EasyAnalytics
{
    static readonly EasyAnalytics instance = new EasyAnalytics();
    public static EasyAnalytics Instance { get { return instance; } }

    public void trackerWithTrackingId(string id) { Device.Show("analytics: tracker " + id); }

    public void sendView(string screen) { Device.Show("analytics: view " + screen); }

    public void sendEventWith(string category, string action, string label, long value)
    {
        Device.Show("analytics: event " + category + " | " + action + " | " + label + " | " + value);
    }

    public void sendTiming(string category, long interval, string name, string label)
    {
        Device.Show("analytics: timing " + category + " " + interval);
    }
}
