/*
 * At start, when cloud recognition is off, or offline mode is on and no connection is available,
 * the Vuforia dataset named after the application is loaded and activated on the image tracker.
 * Every trackable behaviour belonging to that dataset then gets a LocalTrackTarget component and
 * starts extended tracking.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DatasetController : MonoBehaviour
{
    private DataSet currentDataSet;

    void Start()
    {
        if (!AppController.Instance.useCloudReco || (AppController.Instance.useOfflineMode && !AppController.IsOnlineAvailable()))
        {
            if (DataSet.Exists(AppController.Instance.applicationName))
            {
                ImageTracker imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();

                if (imageTracker != null)
                {
                    currentDataSet = imageTracker.CreateDataSet();

                    // If loading or activation fails, the method returns before any targets are
                    // set up. A failed load leaves the created dataset inactive.
                    if (!currentDataSet.Load(AppController.Instance.applicationName))
                    {
                        Debug.Log("Can't load dataset.");

                        return;
                    }

                    if (!imageTracker.ActivateDataSet(currentDataSet))
                    {
                        Debug.Log("Could not activate data set.");

                        return;
                    }

                    AddTrackableTargets();
                }
            }
        }
    }

    /// <summary>
    /// Behaviours are filtered by membership in currentDataSet, so trackables from other datasets
    /// are left untouched. Each matching object must carry an ImageTargetBehaviour, or the cast
    /// line throws.
    /// </summary>
    private void AddTrackableTargets()
    {
        IEnumerable<TrackableBehaviour> tbs = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();

        foreach (TrackableBehaviour tb in tbs)
        {
            if (currentDataSet.Contains(tb.Trackable))
            {
                tb.gameObject.AddComponent<LocalTrackTarget>();
                ((ExtendedTrackable)tb.gameObject.GetComponent<ImageTargetBehaviour>().ImageTarget).StartExtendedTracking();
            }
        }
    }
}
