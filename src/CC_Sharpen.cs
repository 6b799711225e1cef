/*
 * Screen effect that passes the one-pixel texel size of the current screen, plus strength and
 * clamp, to its material and blits the frame through it.
 */
using UnityEngine;

[ExecuteInEditMode]
[AddComponentMenu("Colorful/Sharpen")]
public class CC_Sharpen : CC_Base
{
	public float strength = 0.6f;
	public float clamp = 0.05f;
	
	
	void OnRenderImage(RenderTexture source, RenderTexture destination)
	{
		material.SetFloat ("_px", 1.0f / (float)Screen.width);
		material.SetFloat ("_py", 1.0f / (float)Screen.height);
		material.SetFloat ("_strength", this.strength);
		material.SetFloat ("_clamp", this.clamp);
		
		Graphics.Blit (source, destination, this.material);
	}
}
