/*
 * Chooses a phone or tablet layout from the physical screen size, removes the children that do not
 * belong to the current scene type, and fades the "Loading" child in and out. Init must run first,
 * because it caches the loader. SetLoaderRoutine waits until the loader is cached before it fades
 * anything. A SetLoader call made during a fade is not queued as asked. It only sets a flag, and
 * the running fade then replays in the opposite direction once it ends.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof (UIPanel))]
[RequireComponent (typeof (UIAnchor))]
public class SDGUIPanelController : MonoBehaviour {
	
	protected bool moving=false;
	protected UIAnchor thisAnchor;
	protected float scaleRatio;
	
	public struct MovementInfo {
		public float units;
		public float moveSpeed;
		public bool smoothMovement;
		public bool instant;
		public float currentXOffset;
		public float targetXOffset;
	};
	protected MovementInfo currentMovement=new MovementInfo();	
	
	protected Transform loader;
	private bool loaderAnim=false;
	/// <summary>
	/// Set by SetLoader while a fade runs and read when the fade ends. However many calls arrive
	/// meanwhile, they collapse into one reversed replay.
	/// </summary>
	private bool loaderCallEnd=false; //If we SetLoader while still running a SetLoader coroutine, we call for a Coroutine recall at the end of the current.
	
	/// <summary>
	/// Set by ChooseTabletUI or ChoosePhoneUI during Init.
	/// </summary>
	protected bool isTablet=false;
	
	private void ChooseTabletUI ()
	{
		isTablet = true;
		
		// Both containers must exist, otherwise nothing is moved or destroyed. The kept
		// container's children are lifted to the panel root so that later Find paths such as
		// "AR/HeaderText" resolve directly under this panel.
		if (transform.Find("Tablet") != null && transform.Find("Phone") != null) {
			Destroy(transform.Find("Phone").gameObject);
			
			foreach(Transform tabletItem in transform.Find("Tablet").Children()){
				tabletItem.parent = transform;
			}
			
			Destroy(transform.Find("Tablet").gameObject);
		}
	}
	
	private void ChoosePhoneUI ()
	{
		isTablet = false;
		
		if (transform.Find("Tablet") != null && transform.Find("Phone") != null) {
			Destroy(transform.Find("Tablet").gameObject);
			
			foreach(Transform phoneItem in transform.Find("Phone").Children()){
				phoneItem.parent = transform;
			}
			
			Destroy(transform.Find("Phone").gameObject);
		}		
	}
	
	public virtual void Init () {
		// A screen wider than 15 cm, or a reported size of 0, gets the tablet layout. For example,
		// 10 cm selects phone.
		if (ViewController.GetScreenPhysicalSizeCm() > 15 || ViewController.GetScreenPhysicalSizeCm() == 0) {
			ChooseTabletUI();
		} else {
			ChoosePhoneUI();
		}
		
		RemoveOtherSceneChildren();
		
		// Drops the last seven characters of the name, so "Status(Clone)" becomes "Status". The
		// name must be at least seven characters long, or Remove throws.
		transform.name=transform.name.Remove(transform.name.Length-7);
		
		thisAnchor=GetComponent<UIAnchor>();
	}
	
	public virtual void ScreenOrientationChange(DeviceOrientation oldOr, DeviceOrientation newOr){
		
	}
	
	protected void RemoveOtherSceneChildren () {

		var sceneType = ViewController.Instance.currentSceneType;
		var children = transform.Children();
		
		foreach (Transform childTransform in children) {
			// Keeps only the child named after the current scene type, "SharedContent" and
			// "Loading". Every other child is destroyed.
			if (childTransform.name != sceneType.ToString() && childTransform.name != "SharedContent" && childTransform.name != "Loading") {
				Destroy(childTransform.gameObject);
			}
			if (childTransform.name == "Loading") {
				loader=childTransform;
				// The loader starts hidden, and SetLoaderRoutine activates it only when fading in.
				loader.gameObject.SetActive(false);
			}
			
		}
	}
	
	public void SetLoader(bool isLoading) {
		// A call made while a fade runs only sets loaderCallEnd. The requested direction is not
		// stored.
		if (loaderAnim) {
			loaderCallEnd=true;
			return;
		}
		StartCoroutine(SetLoaderRoutine(isLoading));
	}
	
	IEnumerator SetLoaderRoutine (bool isLoading) {
		loaderAnim = true;
		//wait for the child loader to be found
		while (loader == null) {
			yield return null;
		}
		var f = 0f;
		if (isLoading) {
			f=0f;
			loader.gameObject.SetActive(true);

			// Alpha rises by deltaTime each frame until it reaches 0.75. At 60 fps that is about
			// 0.0167 per frame, so roughly 45 frames.
			while (f < .75f){
				yield return new WaitForEndOfFrame();
				f+=Time.deltaTime*(1/1f);
				foreach (GameObject child in loader.gameObject.Children()) {
					if (child.GetComponent<UISprite>() != null) {
						child.GetComponent<UISprite>().alpha=f;	
					} else if (child.GetComponent<UISprite>() != null) {
						child.GetComponent<UISprite>().alpha=f;	
					} else if (child.GetComponent<UILabel>() != null) {
						child.GetComponent<UILabel>().alpha=f;
					} 
				}
			}
		} else {
			// The fade out starts from the same 0.75 ceiling and stops at or below 0. The loader
			// is then deactivated.
			f=.75f;
			while (f > 0f){
				yield return new WaitForEndOfFrame();
				f-=Time.deltaTime*(1/1f);
				foreach (GameObject child in loader.gameObject.Children()) {
					if (child.GetComponent<UISprite>() != null) {
						child.GetComponent<UISprite>().alpha=f;	
					} else if (child.GetComponent<UISprite>() != null) {
						child.GetComponent<UISprite>().alpha=f;	
					} else if (child.GetComponent<UILabel>() != null) {
						child.GetComponent<UILabel>().alpha=f;
					} 
				}
			}
			loader.gameObject.SetActive(false);
		}
		
		loaderAnim=false;
		
		if (loaderCallEnd) {
			loaderCallEnd=false;
			// Replays in the opposite direction of the fade that just finished. For example, a
			// call made during a fade in produces a fade out.
			StartCoroutine(SetLoaderRoutine(!isLoading));
		}
	}
}
