/*
 * Shows how far a colour swatch has loaded by filling its sprite.
 */
using UnityEngine;

public class SwatchLoader : MonoBehaviour {

	public void SetProgress(float progress) {
		GetComponent<UISprite>().fillAmount = progress;
	}
}
