/*
 * At start, tints this object's shared material "_Color" and its UIWidget colour, where present,
 * with the app's loader colour.
 */
using UnityEngine;

public class SetLoaderColor : MonoBehaviour {

	void Start () {
		if (transform.renderer != null) {
			transform.renderer.sharedMaterial.SetColor("_Color", AppController.Instance.loaderColor);
		}
		if (transform.GetComponent<UIWidget>() != null) {
			transform.GetComponent<UIWidget>().color = AppController.Instance.loaderColor;
		}
	}
}
