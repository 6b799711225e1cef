// Stand-in for Vuforia's user-defined target building (2.x API): ImageTargetBuilder, TrackableSource, the
// UserDefinedTargetBuildingBehaviour and its handler interface. The frame quality of the camera view comes
// from device input (QCARStandIn.SetFrameQuality); a target can be built from a view of some quality.
using System.Collections.Generic;
using UnityEngine;

public class TrackableSource
{
    internal readonly string name;
    internal readonly float width;
    internal TrackableSource(string name, float width) { this.name = name; this.width = width; }
}

public class ImageTargetBuilder
{
    public enum FrameQuality { FRAME_QUALITY_NONE = -1, FRAME_QUALITY_LOW = 0, FRAME_QUALITY_MEDIUM = 1, FRAME_QUALITY_HIGH = 2 }

    internal bool scanning;
    internal TrackableSource built;

    internal FrameQuality Quality { get { return scanning ? QCARStandIn.frameQuality : FrameQuality.FRAME_QUALITY_NONE; } }

    internal bool Build(string name, float width)
    {
        if (Quality == FrameQuality.FRAME_QUALITY_NONE) return false;
        built = new TrackableSource(name, width);
        return true;
    }
}

public interface IUserDefinedTargetEventHandler
{
    void OnInitialized();
    void OnFrameQualityChanged(ImageTargetBuilder.FrameQuality frameQuality);
    void OnNewTrackableSource(TrackableSource trackableSource);
}

// Reports frame quality changes while scanning and a built source, each on the next frame.
public class UserDefinedTargetBuildingBehaviour : MonoBehaviour
{
    readonly List<IUserDefinedTargetEventHandler> handlers = new List<IUserDefinedTargetEventHandler>();
    bool initialized;
    ImageTargetBuilder.FrameQuality lastQuality = ImageTargetBuilder.FrameQuality.FRAME_QUALITY_NONE;

    ImageTargetBuilder Builder { get { return TrackerManager.Instance.GetTracker<ImageTracker>().builder; } }

    void Start()
    {
        initialized = true;
        foreach (IUserDefinedTargetEventHandler h in handlers.ToArray()) h.OnInitialized();
    }

    public void RegisterEventHandler(IUserDefinedTargetEventHandler handler)
    {
        if (handlers.Contains(handler)) return;
        handlers.Add(handler);
        if (initialized) handler.OnInitialized();
    }

    public void StartScanning() { Builder.scanning = true; }

    public void BuildNewTarget(string targetName, float sceenSizeWidth)
    {
        if (!Builder.Build(targetName, sceenSizeWidth)) Debug.Log("ImageTargetBuilder: no target built from a view of no quality");
    }

    void Update()
    {
        ImageTargetBuilder.FrameQuality q = Builder.Quality;
        if (q != lastQuality)
        {
            lastQuality = q;
            foreach (IUserDefinedTargetEventHandler h in handlers.ToArray()) h.OnFrameQualityChanged(q);
        }
        TrackableSource source = Builder.built;
        if (source == null) return;
        Builder.built = null;
        foreach (IUserDefinedTargetEventHandler h in handlers.ToArray()) h.OnNewTrackableSource(source);
    }
}
