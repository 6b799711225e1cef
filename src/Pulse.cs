/*
 * Animates a UIWidget in one of two ways. PingPong darkens the colour back and forth. FadeAndWait
 * alternates between showing, fading out, staying hidden and fading in. The state switches are
 * based on time since level load, so it does no harm when OnGUI runs several times per frame.
 */
using UnityEngine;
using System.Collections;

public class Pulse : MonoBehaviour
{
	private UIWidget target;
	private bool hidden=false;
	private float hidingTime=0f;
	private float revealTime=0f;
	public enum PulseType {
		PingPong=0,
		FadeAndWait=1
	};
		
	public PulseType pulseType = Pulse.PulseType.PingPong;
	public float pulseSpeed = 1f;
	public float pulseAmount = 0.3f;
	public float waitHiddenTime = 10f;
	public float waitRevealedTime = 5f;
	private float fadeSpeed = 1f;
	void Awake (){
		if (pulseType == PulseType.PingPong) {
			// PingPong darkens the colour toward 1 − pulseAmount. With 0.3 and speed 1, the colour
			// goes from white to 0.7 grey over 0.3 s and back.
			pulseAmount = Mathf.Clamp01(pulseAmount);
		}else if (pulseType == PulseType.FadeAndWait) {
			pulseAmount = 1f;
		}
		target = gameObject.transform.GetComponent<UIWidget>();
		// The component removes itself if there is no widget to drive.
		if (target == null) Destroy(this);
	}
	
	private void OnGUI (){	
		if (pulseType == PulseType.PingPong) {
			float bright = Mathf.PingPong(Time.timeSinceLevelLoad*pulseSpeed, pulseAmount);
			target.color=new Color(1f-bright,1f-bright,1f-bright,1f);
		} else if (pulseType == PulseType.FadeAndWait) {
			if (hidden) {
				// The hidden period is counted from the start of the fade out. With the defaults,
				// a widget hides 5 s after it is revealed and reappears 10 s after it starts
				// hiding.
				if (Time.timeSinceLevelLoad - hidingTime > waitHiddenTime) {
					hidden=false;
					revealTime=Time.timeSinceLevelLoad;
					StopCoroutine("FadeOut");
					StartCoroutine("FadeIn");
				}
			}else {
				if (Time.timeSinceLevelLoad - revealTime > waitRevealedTime) {
					hidden = true;
					hidingTime=Time.timeSinceLevelLoad;
					StopCoroutine("FadeIn");
					StartCoroutine("FadeOut");
				}
			}
		}
	}
	
	private IEnumerator FadeIn() {
		while (target.alpha < 1f) {
			target.alpha=Mathf.Clamp01((Time.timeSinceLevelLoad-revealTime)*fadeSpeed);
			yield return new WaitForEndOfFrame();
		}
	}
	
	private IEnumerator FadeOut() {
		while (target.alpha > 0f) {
			// With t = elapsed × fadeSpeed, this equals 1 − t for t between 0 and 1. For example,
			// t = 0.25 gives alpha 0.75.
			target.alpha=Mathf.Clamp01(Mathf.Abs(Mathf.Clamp((Time.timeSinceLevelLoad-hidingTime)*fadeSpeed-1f, -1f, 0f)));
			yield return new WaitForEndOfFrame();
		}
	}
}
