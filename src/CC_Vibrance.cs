/*
 * Scales amount by 0.02 for the material, so 50 becomes 1.0, then blits the frame through it.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Colorful/Vibrance")]
public class CC_Vibrance : CC_Base {
	public float amount = 0.0f;
	
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		material.SetFloat ("_amount", this.amount * 0.02f);
		
		Graphics.Blit (source, destination, material);
	}
}
