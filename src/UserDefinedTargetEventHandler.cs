/*
 * Builds the user-defined ("dynamic") marker from the camera view. It registers with the
 * UserDefinedTargetBuildingBehaviour on its object; once that is initialised it activates
 * AppController's dynamic-marker data set (created on first use) and keeps scanning. Frame quality
 * changes go to ViewController, which tints the camera button. BuildNewTarget (the camera button)
 * asks for a target from the current view; when its trackable source arrives, the earlier dynamic
 * marker is untracked and destroyed and a new target made from AppController's imageTargetPrefab
 * joins the data set, which is activated again so the target just captured is tracked at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserDefinedTargetEventHandler : MonoBehaviour, IUserDefinedTargetEventHandler
{
	public const string dynamicMarkerName = "dynamic-marker";

	private UserDefinedTargetBuildingBehaviour targetBuildingBehaviour;
	private ImageTracker imageTracker;

	void Start()
	{
		targetBuildingBehaviour = GetComponent<UserDefinedTargetBuildingBehaviour>();
		if (targetBuildingBehaviour != null)
			targetBuildingBehaviour.RegisterEventHandler(this);
		else
			Debug.LogWarning("UserDefinedTargetEventHandler: no UserDefinedTargetBuildingBehaviour on " + name);
	}

	public void OnInitialized()
	{
		imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
		if (imageTracker == null)
			return;

		// The data set lives on AppController, so it survives scene loads; it is activated on each.
		if (AppController.Instance.dynamicMarkerDataSet == null)
			AppController.Instance.dynamicMarkerDataSet = imageTracker.CreateDataSet();
		imageTracker.ActivateDataSet(AppController.Instance.dynamicMarkerDataSet);
		targetBuildingBehaviour.StartScanning();
	}

	public void OnFrameQualityChanged(ImageTargetBuilder.FrameQuality frameQuality)
	{
		if (ViewController.Instance != null)
			ViewController.Instance.SetFrameQuality(frameQuality);
	}

	public void OnNewTrackableSource(TrackableSource trackableSource)
	{
		DataSet dataSet = AppController.Instance.dynamicMarkerDataSet;
		if (imageTracker == null || dataSet == null)
			return;

		// A data set can only be changed while it is inactive.
		imageTracker.DeactivateDataSet(dataSet);

		// Only one dynamic marker at a time: the product leaves the earlier one before it is destroyed.
		foreach (TrackableBehaviour earlier in TrackerManager.Instance.GetStateManager().GetTrackableBehaviours())
		{
			if (dataSet.Contains(earlier.Trackable))
			{
				if (AssetController.Instance.currentTrackTarget == earlier.gameObject)
					AssetController.Instance.UntrackTarget(earlier.gameObject);
				dataSet.Destroy(earlier.Trackable, true);
			}
		}

		GameObject target = Instantiate(AppController.Instance.imageTargetPrefab) as GameObject;
		dataSet.CreateTrackable(trackableSource, target);
		// Found and lost events reach AssetController through LocalTrackTarget, as for the data set's markers.
		if (target.GetComponent<LocalTrackTarget>() == null)
			target.AddComponent<LocalTrackTarget>();

		imageTracker.ActivateDataSet(dataSet);
	}

	/// <summary>
	/// Builds a target from what the camera sees now; the width is that of the target prefab.
	/// </summary>
	public void BuildNewTarget()
	{
		if (targetBuildingBehaviour == null)
			return;
		targetBuildingBehaviour.BuildNewTarget(dynamicMarkerName, AppController.Instance.imageTargetPrefab.transform.localScale.x);
	}
}
