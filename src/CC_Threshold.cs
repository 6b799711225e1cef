/*
 * Scales the 0–255 threshold into 0–1 for the material (128 becomes about 0.502), then blits the
 * frame through it.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Colorful/Threshold")]
public class CC_Threshold : CC_Base 
{
	public float threshold = 128f;

	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		material.SetFloat ("_threshold", this.threshold / 255.0f);


		Graphics.Blit (source, destination, this.material);
	}
}
