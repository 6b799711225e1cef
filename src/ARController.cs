/*
 * Drives cloud image recognition as a single-instance MonoBehaviour registered with the attached
 * CloudRecoBehaviour. On each search result, it resets product scale and either treats the marker
 * as a trial marker or maps it to a product. It then spawns a fresh target from the prefab, sized
 * to the result, starts tracking on it and switches cloud reco off. OnInitialized must run before
 * a result arrives, because it sets targetFinder.
 */
using UnityEngine;

[RequireComponent(typeof(CloudRecoBehaviour))]
public class ARController : MonoBehaviour, ICloudRecoEventHandler {

	private static ARController instance;

	// Attached cloud reco objects
	CloudRecoBehaviour cloudRecoBehaviour;
	ImageTracker imageTracker;
	TargetFinder targetFinder;

	public static ARController Instance
	{
		get { return instance; }
	}

	public GameObject currentImageTargetObj;
	public GameObject cloudImageTargetPrefab;

	private void Awake()
	{
		if (Instance != null)
		{
			Debug.Log(@"ARController found, destroying duplicate.");
			// Destroy(this) removes only this component, not its GameObject, and the first
			// instance stays in the static field.
			Destroy(this);
			return;
		}
		instance = this;
	}

	private void Start()
	{
		// Cloud reco runs only when both the cloud-reco and scan-mode flags are set.
		if (AppController.Instance.useCloudReco && AppController.Instance.scanMode)
		{
			EnableCloudReco();
			DisableLocalImageTargets();
		}
		else
			Destroy(transform.gameObject);	// there shouldn't be multiple controller objects (positioning doesn't seem to work well with cloud reco otherwise)
	}

	private void DisableLocalImageTargets()
	{
		foreach (ImageTargetBehaviour itBehaviour in FindObjectsOfType(typeof(ImageTargetBehaviour)))
		{
			if (itBehaviour.gameObject.name == @"ImageTarget")
			{
				itBehaviour.enabled = false;
			}
		}
	}

	public void OnInitialized()
	{
		imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
		targetFinder = imageTracker.TargetFinder;
	}

	public void OnInitError(TargetFinder.InitState initError)
	{
		Debug.Log("Init Error: " + initError.ToString());
	}

	public void OnUpdateError(TargetFinder.UpdateState updateError)
	{
		Debug.Log("Update Error: " + updateError.ToString());
	}

	public void OnStateChanged(bool scanning)
	{
		Debug.Log("State changed, scanning : " + scanning);

		// Clear old targets when we start scanning; scanning means the target finder failed to match on an image with the current data set
		if (scanning && targetFinder != null)
		{
			targetFinder.ClearTrackables(true);
		}
	}

	// This event gets called every time the cloud reco returns a successful result
	public void OnNewSearchResult(TargetFinder.TargetSearchResult targetSearchResult)
	{
		AssetController.Instance.currentBaseScale  = 1.0f;	// Reset product size
		AssetController.Instance.currentAssetScale = 1.0f;	// (keep these separate for adjusting case/assembly size)
		bool trialMarker = false;
		// This stops any WaitForMarkerID coroutine that was started by name on this component.
		StopCoroutine("WaitForMarkerID");

		Debug.Log("Marker ID: " + targetSearchResult.UniqueTargetId);

		// Marker checks apply only in scan mode when not launched by Web2App; otherwise every
		// result is placed.
		if (!AppController.Instance.launchedByWeb2App && AppController.Instance.scanMode)
		{
			// Trial markers keep the current product, reset correctTrialID and show the popup. A
			// non-trial marker for which ChangeProductIDByMarker returns false ends the method
			// before any target is created, so cloud reco stays on and scanning continues.
			if (AssetController.Instance.trialMarkerIDs.Contains(targetSearchResult.UniqueTargetId))
			{
				trialMarker = true;
				AssetController.Instance.correctTrialID = false;
				ViewController.Instance.ToggleTrialIDPopup(true);
			}
			else if (!AssetController.Instance.ChangeProductIDByMarker(targetSearchResult.UniqueTargetId, false))
				return; // no change
		}

		InstantiateImageTargetBase(targetSearchResult, trialMarker);
		// The new target is created first, so EnableTracking binds the result to the new object
		// rather than the destroyed one.
		targetFinder.EnableTracking(targetSearchResult, currentImageTargetObj);

		// Disabling also unregisters this handler and nulls cloudRecoBehaviour, so only
		// EnableCloudReco resumes scanning.
		DisableCloudReco();
	}

	// Instantiate instance of image target
	void InstantiateImageTargetBase(TargetFinder.TargetSearchResult targetSearchResult, bool trialDelay = false)
	{
		// The old target is untracked before it is destroyed, so AssetController drops its
		// reference first.
		if (currentImageTargetObj != null)
		{
			AssetController.Instance.UntrackTarget(currentImageTargetObj);
			Destroy(currentImageTargetObj);
		}

		currentImageTargetObj =
			Instantiate(cloudImageTargetPrefab) as GameObject;
		// TargetSize is applied uniformly on all three axes.
		currentImageTargetObj.transform.localScale =
			new Vector3(targetSearchResult.TargetSize, targetSearchResult.TargetSize, targetSearchResult.TargetSize);
		
		AssetController.Instance.TrackTarget(currentImageTargetObj, trialDelay);
	}

	#region Cloud Reco

	public void EnableCloudReco()
	{
		Debug.Log("Cloud reco enabled");

		// The handler is registered only when the reference is null, that is, on first use or
		// after DisableCloudReco has cleared it.
		if (cloudRecoBehaviour == null)
		{
			Debug.Log("Cloud reco registered");
			cloudRecoBehaviour = GetComponent<CloudRecoBehaviour>();
			cloudRecoBehaviour.RegisterEventHandler(this);
		}

		cloudRecoBehaviour.CloudRecoEnabled = true;

		// Focus camera mode for cloud reco
		AppController.Instance.SetCameraFocus();
	}

	public void DisableCloudReco()
	{
		if (cloudRecoBehaviour != null)
		{
			Debug.Log("Cloud reco disabled.");
			cloudRecoBehaviour.CloudRecoEnabled = false;
			cloudRecoBehaviour.UnregisterEventHandler(this);
			cloudRecoBehaviour = null;
		}
	}
	#endregion
}
