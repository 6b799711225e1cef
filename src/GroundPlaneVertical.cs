/*
 * Every frame, turns this object so that it faces the ARCamera around the vertical axis only.
 */
using UnityEngine;

public class GroundPlaneVertical : MonoBehaviour {
	private Transform cameraTransform;
	
	public float xRot = 0f;
	public float zRot = 0f;
	
	// Use this for initialization
	void Start () {
		cameraTransform = GameObject.Find("ARCamera").transform;
	}
	
	// Update is called once per frame
	void Update () {
		if (cameraTransform != null) {
			LookToCamera();
		}
	}
	
	void LookToCamera () {
		transform.LookAt(cameraTransform.position, Vector3.up);
		// Keeps only the yaw from LookAt, offsets it by −90°, and applies a fixed 90° roll about
		// z. Pitch toward the camera is discarded.
		transform.rotation = Quaternion.Euler(0, transform.rotation.eulerAngles.y-90, 90);
	}
}
