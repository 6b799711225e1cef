// Stand-in for Vuforia (Unity extension 2.x API): trackables and their behaviours, data sets read from
// Assets/StreamingAssets/QCAR/<name>.xml (a plain list of target names, one a line), the image tracker,
// tracker and state managers, and the camera device. Which markers the camera sees comes from device
// input (QCARStandIn); a marker in view is tracked while the tracker and the camera run and its target
// belongs to an active data set (or was enabled by the cloud target finder).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public interface Trackable { string Name { get; } int ID { get; } }
public interface ExtendedTrackable : Trackable { bool StartExtendedTracking(); bool StopExtendedTracking(); }
public interface ImageTarget : ExtendedTrackable { }

internal class ImageTargetImpl : ImageTarget
{
    static int nextId;
    public string Name { get; private set; }
    public int ID { get; private set; }
    internal readonly DataSet dataSet; // null for a cloud target enabled by the TargetFinder
    internal TrackableBehaviour behaviour;
    internal bool extended;

    internal ImageTargetImpl(string name, DataSet dataSet) { Name = name; ID = ++nextId; this.dataSet = dataSet; }
    public bool StartExtendedTracking() { extended = true; return true; }
    public bool StopExtendedTracking() { extended = false; return true; }
}

public interface ITrackableEventHandler
{
    void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
}

public class TrackableBehaviour : MonoBehaviour
{
    public enum Status { UNKNOWN, UNDEFINED, NOT_FOUND, DETECTED, TRACKED, EXTENDED_TRACKED }

    [SerializeField] string mTrackableName = "";
    Status status = Status.UNKNOWN;
    readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();
    internal ImageTargetImpl trackable;

    // The target this behaviour stands for (scene wiring: TrackableName=marker01).
    public string TrackableName { get { return mTrackableName; } set { mTrackableName = value; } }
    public Trackable Trackable { get { return trackable; } }
    public Status CurrentStatus { get { return status; } }
    internal bool Tracked { get { return status == Status.DETECTED || status == Status.TRACKED || status == Status.EXTENDED_TRACKED; } }

    public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
    {
        if (!handlers.Contains(handler)) handlers.Add(handler);
    }

    internal void Associate(ImageTargetImpl t)
    {
        trackable = t;
        t.behaviour = this;
        mTrackableName = t.Name;
    }

    internal void SetStatus(Status newStatus)
    {
        if (newStatus == status) return;
        Status previous = status;
        status = newStatus;
        foreach (ITrackableEventHandler h in handlers.ToArray()) h.OnTrackableStateChanged(previous, newStatus);
    }

    public override string StandInState() { return "target " + TrackableName + " " + status; }
}

public class ImageTargetBehaviour : TrackableBehaviour
{
    public ImageTarget ImageTarget { get { return trackable; } }
}

public class DataSet
{
    internal readonly List<ImageTargetImpl> trackables = new List<ImageTargetImpl>();

    static string PathOf(string name) { return Path.Combine(Application.dataPath, "StreamingAssets", "QCAR", name + ".xml"); }
    public static bool Exists(string name) { return File.Exists(PathOf(name)); }

    // Each target gets the active ImageTargetBehaviour with its TrackableName, or a new object named after it.
    public bool Load(string name)
    {
        if (!Exists(name)) return false;
        foreach (string raw in File.ReadAllLines(PathOf(name)))
        {
            string n = raw.Trim();
            if (n.Length == 0 || n.StartsWith("//") || trackables.Exists(t => t.Name == n)) continue;
            ImageTargetImpl target = new ImageTargetImpl(n, this);
            trackables.Add(target);
            ImageTargetBehaviour b = null;
            foreach (ImageTargetBehaviour c in UnityEngine.Object.FindObjectsOfType(typeof(ImageTargetBehaviour)))
                if (c.TrackableName == n && c.trackable == null) { b = c; break; }
            (b ?? new GameObject(n).AddComponent<ImageTargetBehaviour>()).Associate(target);
        }
        return true;
    }

    public IEnumerable<Trackable> GetTrackables() { return trackables.ToArray(); }
    public bool Contains(Trackable trackable) { return trackable is ImageTargetImpl t && trackables.Contains(t); }

    // A user-defined target from a built source, on the given object; the data set must not be active.
    public TrackableBehaviour CreateTrackable(TrackableSource source, GameObject gameObject)
    {
        ImageTracker tracker = TrackerManager.Instance.GetTracker<ImageTracker>();
        if (source == null || gameObject == null || tracker.active.Contains(this)) return null;
        ImageTargetBehaviour b = gameObject.GetComponent<ImageTargetBehaviour>() ?? gameObject.AddComponent<ImageTargetBehaviour>();
        ImageTargetImpl target = new ImageTargetImpl(source.name, this);
        trackables.Add(target);
        b.Associate(target);
        QCARStandIn.inView.Add(source.name); // built from what the camera sees now
        return b;
    }

    public bool Destroy(Trackable trackable, bool destroyGameObject)
    {
        ImageTargetImpl t = trackable as ImageTargetImpl;
        if (t == null || !trackables.Remove(t)) return false;
        QCARStandIn.Unlink(t, destroyGameObject);
        return true;
    }
}

public class Tracker
{
}

public class ImageTracker : Tracker
{
    internal bool running = true; // started by QCAR at initialisation
    internal readonly List<DataSet> active = new List<DataSet>();
    readonly TargetFinder finder = new TargetFinder();
    internal readonly ImageTargetBuilder builder = new ImageTargetBuilder();

    public TargetFinder TargetFinder { get { return finder; } }

    public bool Start()
    {
        running = true;
        QCARStandIn.Detect();
        return true;
    }

    // Stopping loses every tracked target.
    public void Stop()
    {
        running = false;
        QCARStandIn.Lose(b => true);
    }

    public DataSet CreateDataSet() { return new DataSet(); }

    public bool ActivateDataSet(DataSet dataSet)
    {
        if (dataSet == null) return false;
        if (!active.Contains(dataSet)) active.Add(dataSet);
        QCARStandIn.Detect();
        return true;
    }

    public bool DeactivateDataSet(DataSet dataSet)
    {
        if (!active.Remove(dataSet)) return false;
        QCARStandIn.Lose(b => b.trackable.dataSet == dataSet);
        return true;
    }

    internal bool Live(ImageTargetImpl t) { return t.dataSet != null ? active.Contains(t.dataSet) : finder.enabledTargets.Contains(t); }
}

public class StateManager
{
    public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
    {
        List<TrackableBehaviour> list = new List<TrackableBehaviour>();
        foreach (TrackableBehaviour b in UnityEngine.Object.FindObjectsOfType(typeof(TrackableBehaviour)))
            if (b.trackable != null) list.Add(b);
        return list;
    }
}

public class TrackerManager
{
    static readonly TrackerManager instance = new TrackerManager();
    readonly StateManager stateManager = new StateManager();
    internal ImageTracker imageTracker;

    public static TrackerManager Instance { get { return instance; } }
    public T GetTracker<T>() where T : Tracker { return (imageTracker ?? (imageTracker = new ImageTracker())) as T; }
    public StateManager GetStateManager() { return stateManager; }
}

public class CameraDevice
{
    public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_TRIGGERAUTO, FOCUS_MODE_CONTINUOUSAUTO, FOCUS_MODE_INFINITY, FOCUS_MODE_MACRO }

    static readonly CameraDevice instance = new CameraDevice();
    internal bool running = true;
    FocusMode focusMode = FocusMode.FOCUS_MODE_NORMAL;

    public static CameraDevice Instance { get { return instance; } }

    public bool Start()
    {
        running = true;
        QCARStandIn.Detect();
        return true;
    }

    public bool Stop()
    {
        running = false;
        return true;
    }

    public bool SetFocusMode(FocusMode mode)
    {
        focusMode = mode;
        return true;
    }
}

// Vuforia's ARCamera behaviour: initialises QCAR for the scene (a fresh tracker, running, and the camera
// started). Put it on the AR scene's ARCamera.
public class QCARBehaviour : MonoBehaviour
{
    void Awake() { QCARStandIn.Reset(); }
}
