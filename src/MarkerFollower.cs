/*
 * Every frame, moves this object to the tracked marker's position. It then places each direct
 * child at AssetController's desired position, rotation and scale. The position adds the backend
 * offset, and the scale is base × asset scale, so 0.05 and 2 give 0.1.
 */
using UnityEngine;
using System;

public class MarkerFollower : MonoBehaviour {
	
	private ImageTargetBehaviour target;
	private Transform thisTransform;
	
	// Use this for initialization
	void Start () {
		thisTransform = transform;
	}
	
	// Update is called once per frame
	void Update () {
		UpdatePosition();
	}
	
	void UpdatePosition () {
		if (target != null){
			thisTransform.position = target.transform.position;
			
			foreach (Transform child in thisTransform.GetComponentsInChildren<Transform>()) {
				if (child == thisTransform)
					continue;
				// GetComponentsInChildren returns all descendants, so this check limits the
				// changes to direct children.
				if (child.parent != null && child.parent != thisTransform)
					continue;
				child.localRotation = Quaternion.Euler(AssetController.Instance.currentAssetRotation + AssetController.Instance.backendAssetRotation);
				if (child.name.Contains("Shadow")) {
					// Children named with "Shadow" keep the desired x and z but are placed at a
					// height of 0 before the backend offset is added.
					child.position = new Vector3(AssetController.Instance.desiredPosition.x, 0f, AssetController.Instance.desiredPosition.z);
				} else {
					child.position = AssetController.Instance.desiredPosition;
				}
                child.position += AssetController.Instance.backendAssetPosition;
				child.localScale = Vector3.one * AssetController.Instance.currentBaseScale * AssetController.Instance.currentAssetScale;
			}
		}
	}
	
	public void SetTarget (ImageTargetBehaviour newTarget) {
		target = newTarget;
	}
	
	public ImageTargetBehaviour GetTarget () {
		return target;
	}
}
