/*
 * Handles Vuforia tracking events for one image target and reports them to AssetController. A
 * found event counts only when the target changes from a non-tracked state to a tracked one. A
 * loss first hides the product mesh and untracks after one second, so a brief dropout that is
 * found again inside that second does not untrack. When forceLoseTarget is set, the target is
 * untracked at once and the flag is consumed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LocalTrackTarget : MonoBehaviour, ITrackableEventHandler {
	
	private bool loseTrackingInProgress;
	private TrackableBehaviour trackableBehaviour;
	
	void Awake () {
		Init(true);
	}
	
	/// <summary>
	/// Extended tracking is requested on every call. Registration happens only when register is
	/// true, so calling Init(false) again from OnTrackingFound does not register the handler twice.
	/// </summary>
	void Init(bool register){
		trackableBehaviour = GetComponent<TrackableBehaviour>();
		if (trackableBehaviour != null) {
			if (register) {
				trackableBehaviour.RegisterTrackableEventHandler(this);
			}
			if (trackableBehaviour.GetComponent<ImageTargetBehaviour>() != null) {
				ImageTarget imageTarget = trackableBehaviour.GetComponent<ImageTargetBehaviour>().ImageTarget;
				if (imageTarget != null){
					if (!imageTarget.StartExtendedTracking())
						Debug.LogWarning("Extended tracking was NOT turned on!!");
				}
			}
		}
	}
	
	public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus) {
        Debug.Log ("OnTrackableStateChanged(prevStatus: "+previousStatus.ToString()+" , newStatus: "+newStatus.ToString());
        if (newStatus == TrackableBehaviour.Status.DETECTED ||
            newStatus == TrackableBehaviour.Status.TRACKED ||
            newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED) {
			// Moving between DETECTED, TRACKED and EXTENDED_TRACKED does not fire a new found
			// event.
			if(    previousStatus != TrackableBehaviour.Status.DETECTED 
			    && previousStatus != TrackableBehaviour.Status.EXTENDED_TRACKED
			    && previousStatus != TrackableBehaviour.Status.TRACKED)
	        {
            	OnTrackingFound();
			}
        }
		else
		{	
			// A change away from UNKNOWN is not treated as a loss.
			if (previousStatus != TrackableBehaviour.Status.UNKNOWN)
            	OnTrackingLost();
            
			Debug.Log("Tracking lost, previous status: "+previousStatus+"  new status:"+newStatus);
		}
    }
	
	void OnTrackingFound () {
		if (AppController.Instance!=null) {
			loseTrackingInProgress=false;
			// Cancels a pending delayed untrack, so the target stays tracked through a brief loss.
			StopCoroutine("LoseTracking");
			AssetController.Instance.TrackTarget(this);
			AssetController.Instance.ToggleProductMeshVisiblity(true);
			Init(false);
		}
	}
	
	void OnTrackingLost () {
		if (AssetController.Instance!=null) {
			// While a delayed loss is pending, further loss events are ignored.
			if (!loseTrackingInProgress) {
					
				if (AppController.Instance.forceLoseTarget) {
					AssetController.Instance.UntrackTarget(this);
					AppController.Instance.forceLoseTarget=false;
				} else {
					loseTrackingInProgress=true;
					AssetController.Instance.ToggleProductMeshVisiblity(false);
					StartCoroutine("LoseTracking");
				}
			}
		}
	}
	
	IEnumerator LoseTracking () {
		yield return new WaitForSeconds(1);
		loseTrackingInProgress=false;
		AssetController.Instance.UntrackTarget(this);
	}
}
