// Stand-in for Vuforia's cloud recognition (2.x API): CloudRecoBehaviour, its handler interface and the
// TargetFinder. Results come from device input (QCARStandIn.CloudResult) while cloud reco is enabled.
using System.Collections.Generic;
using UnityEngine;

public interface ICloudRecoEventHandler
{
    void OnInitialized();
    void OnInitError(TargetFinder.InitState initError);
    void OnUpdateError(TargetFinder.UpdateState updateError);
    void OnStateChanged(bool scanning);
    void OnNewSearchResult(TargetFinder.TargetSearchResult targetSearchResult);
}

public class TargetFinder
{
    public enum InitState { INIT_DEFAULT, INIT_RUNNING, INIT_SUCCESS, INIT_ERROR_NO_NETWORK_CONNECTION, INIT_ERROR_SERVICE_NOT_AVAILABLE }
    public enum UpdateState
    {
        UPDATE_NO_MATCH, UPDATE_NO_REQUEST, UPDATE_RESULTS_AVAILABLE, UPDATE_ERROR_AUTHORIZATION_FAILED,
        UPDATE_ERROR_PROJECT_SUSPENDED, UPDATE_ERROR_NO_NETWORK_CONNECTION, UPDATE_ERROR_SERVICE_NOT_AVAILABLE,
        UPDATE_ERROR_BAD_FRAME_QUALITY, UPDATE_ERROR_UPDATE_SDK, UPDATE_ERROR_TIMESTAMP_OUT_OF_RANGE, UPDATE_ERROR_REQUEST_TIMEOUT
    }

    public struct TargetSearchResult
    {
        public string TargetName, UniqueTargetId, MetaData;
        public float TargetSize;
    }

    internal readonly List<ImageTargetImpl> enabledTargets = new List<ImageTargetImpl>();
    bool requesting;

    public bool StartRecognition() { requesting = true; return true; }
    public bool Stop() { requesting = false; return true; }
    public bool IsRequesting() { return requesting; }

    // Tracks the result's target on the given object (its ImageTargetBehaviour); it is in view, so found at once.
    public ImageTargetBehaviour EnableTracking(TargetSearchResult result, GameObject gameObject)
    {
        ImageTargetBehaviour b = gameObject.GetComponent<ImageTargetBehaviour>() ?? gameObject.AddComponent<ImageTargetBehaviour>();
        ImageTargetImpl target = new ImageTargetImpl(result.TargetName, null);
        enabledTargets.Add(target);
        b.Associate(target);
        QCARStandIn.inView.Add(result.TargetName);
        QCARStandIn.Detect();
        return b;
    }

    public void ClearTrackables(bool destroyGameObjects)
    {
        foreach (ImageTargetImpl t in enabledTargets.ToArray()) QCARStandIn.Unlink(t, destroyGameObjects);
        enabledTargets.Clear();
    }
}

public class CloudRecoBehaviour : MonoBehaviour
{
    readonly List<ICloudRecoEventHandler> handlers = new List<ICloudRecoEventHandler>();
    bool initialized, recoEnabled;

    TargetFinder Finder { get { return TrackerManager.Instance.GetTracker<ImageTracker>().TargetFinder; } }

    // Initialising the target finder needs the network.
    void Start()
    {
        // This stub decides initialisation only from Application.internetReachability and reports
        // the outcome at once inside Start. Vuforia's own CloudRecoBehaviour initialises the
        // target finder against the cloud service with its access keys, so it can also fail with
        // INIT_ERROR_SERVICE_NOT_AVAILABLE, which this stub never reports.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            foreach (ICloudRecoEventHandler h in handlers.ToArray()) h.OnInitError(TargetFinder.InitState.INIT_ERROR_NO_NETWORK_CONNECTION);
            return;
        }
        initialized = true;
        foreach (ICloudRecoEventHandler h in handlers.ToArray()) h.OnInitialized();
        if (recoEnabled) Scanning(true);
    }

    public void RegisterEventHandler(ICloudRecoEventHandler handler)
    {
        if (handlers.Contains(handler)) return;
        handlers.Add(handler);
        if (initialized) handler.OnInitialized();
    }

    public bool UnregisterEventHandler(ICloudRecoEventHandler handler) { return handlers.Remove(handler); }

    public bool CloudRecoEnabled
    {
        get { return recoEnabled; }
        set
        {
            if (value == recoEnabled) return;
            recoEnabled = value;
            if (initialized) Scanning(value);
        }
    }

    void Scanning(bool on)
    {
        if (on) Finder.StartRecognition(); else Finder.Stop();
        foreach (ICloudRecoEventHandler h in handlers.ToArray()) h.OnStateChanged(on);
    }

    internal void Deliver(TargetFinder.TargetSearchResult result)
    {
        if (!initialized || !recoEnabled) return;
        foreach (ICloudRecoEventHandler h in handlers.ToArray()) h.OnNewSearchResult(result);
    }
}
