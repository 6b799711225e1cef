// Stand-in for the device's camera view as Vuforia sees it (the Player's device inputs): markers coming
// into and out of view, cloud recognition results and the frame quality while building a target.
using System;
using UnityEngine;

public static class QCARStandIn
{
    internal static readonly System.Collections.Generic.HashSet<string> inView = new System.Collections.Generic.HashSet<string>();
    internal static ImageTargetBuilder.FrameQuality frameQuality = ImageTargetBuilder.FrameQuality.FRAME_QUALITY_NONE;

    // The image target of that name comes into view.
    public static void MarkerFound(string name)
    {
        inView.Add(name);
        Detect();
    }

    public static void MarkerLost(string name)
    {
        inView.Remove(name);
        Lose(b => b.trackable.Name == name);
    }

    // Cloud recognition returns a result (while the camera and tracker run and cloud reco is enabled).
    public static void CloudResult(string targetId, float size)
    {
        if (!Seeing) return;
        TargetFinder.TargetSearchResult r = new TargetFinder.TargetSearchResult { TargetName = targetId, UniqueTargetId = targetId, TargetSize = size, MetaData = "" };
        foreach (CloudRecoBehaviour c in UnityEngine.Object.FindObjectsOfType(typeof(CloudRecoBehaviour))) c.Deliver(r);
    }

    // none|low|medium|high: the quality of the camera view for building a user-defined target.
    public static void SetFrameQuality(string quality)
    {
        ImageTargetBuilder.FrameQuality q;
        if (Enum.TryParse("FRAME_QUALITY_" + quality.Trim(), true, out q)) frameQuality = q;
        else Debug.LogError("frame quality is none, low, medium or high: " + quality);
    }

    static ImageTracker Tracker { get { return TrackerManager.Instance.imageTracker; } }
    static bool Seeing { get { return Tracker != null && Tracker.running && CameraDevice.Instance.running; } }

    // Targets in view, of active data sets or enabled cloud targets, become TRACKED.
    internal static void Detect()
    {
        if (!Seeing) return;
        foreach (TrackableBehaviour b in UnityEngine.Object.FindObjectsOfType(typeof(TrackableBehaviour)))
            if (b.enabled && b.trackable != null && inView.Contains(b.trackable.Name) && Tracker.Live(b.trackable))
                b.SetStatus(TrackableBehaviour.Status.TRACKED);
    }

    internal static void Lose(Predicate<TrackableBehaviour> which)
    {
        foreach (TrackableBehaviour b in UnityEngine.Object.FindObjectsOfType(typeof(TrackableBehaviour)))
            if (b.trackable != null && b.Tracked && which(b)) b.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
    }

    // A trackable removed from its data set or target finder: lost, detached, its object destroyed if asked.
    internal static void Unlink(ImageTargetImpl t, bool destroyGameObject)
    {
        TrackableBehaviour b = t.behaviour;
        if (b == null) return;
        if (b.Tracked) b.SetStatus(TrackableBehaviour.Status.NOT_FOUND);
        b.trackable = null;
        if (destroyGameObject) UnityEngine.Object.Destroy(b.gameObject);
    }

    // A new AR scene (QCARBehaviour): fresh tracker, running, camera started, nothing in view yet.
    internal static void Reset()
    {
        inView.Clear();
        frameQuality = ImageTargetBuilder.FrameQuality.FRAME_QUALITY_NONE;
        TrackerManager.Instance.imageTracker = new ImageTracker();
        CameraDevice.Instance.running = true;
    }
}
