/*
 * Orbit camera of the 3D viewer: keeps its camera at distance from the current product (or the
 * origin), turning around it as a finger drags.
 */
using UnityEngine;

public class WebPlayerCameraController : MonoBehaviour {
	public float distance = 10.0f;
	public float degreesPerPixel = 0.25f;
	public float minPitch = -20f;
	public float maxPitch = 80f;

	private float yaw;
	private float pitch;

	void Start() {
		Vector3 angles = transform.eulerAngles;
		yaw = angles.y;
		pitch = angles.x;
	}

	void LateUpdate() {
		if (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Moved) {
			yaw += Input.GetTouch(0).deltaPosition.x * degreesPerPixel;
			pitch = Mathf.Clamp(pitch - Input.GetTouch(0).deltaPosition.y * degreesPerPixel, minPitch, maxPitch);
		}
		Vector3 target = Vector3.zero;
		if (AssetController.Instance != null && AssetController.Instance.visualProduct != null) {
			target = AssetController.Instance.visualProduct.transform.position;
		}
		Quaternion rotation = Quaternion.Euler(pitch, yaw, 0);
		transform.rotation = rotation;
		transform.position = target + rotation * new Vector3(0, 0, -distance);
	}
}
