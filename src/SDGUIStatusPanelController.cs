/*
 * Drives the status overlay: the navigation button, the product name and scale text, the brand
 * logo and the info button. Init configures the navigation button and hides every element.
 * ToggleInfo then swaps the whole overlay off while info is showing and back on afterwards. The
 * brand logo may arrive later than the request to show it. In that case one polling coroutine,
 * guarded by waitingForLogo, shows it once it exists, and HideBrandLogo cancels that wait. The
 * button and logo lookups happen only in the AR scene, so in other scenes the methods that depend
 * on them find null fields.
 */
using UnityEngine;
using System.Collections;

public class SDGUIStatusPanelController : SDGUIPanelController {
	
	private UITexture brandTexture;
	private GameObject closeButton;
	private bool waitingForLogo=false;
	
	private GameObject infoButton;
	/// <summary>
	/// Decides which pair of Show/Hide methods controls the navigation button. True means the
	/// CloseButton pair, false means the BackButton pair.
	/// </summary>
	private bool isCloseButton=false;
	
	public override void Init () {
		base.Init();
		
		if (Application.loadedLevelName == AppController.arSceneName) {
			closeButton = transform.Find("SharedContent/OpenNaviButton/Button").gameObject;
			
			if (closeButton != null) {
				//when there's a Discover scene, we'll use the navi button as toggle for the discover scene and no back button
				if (AppController.Instance.hasProductMenu) {
					// With a product menu, the button becomes an arrow to the discover scene.
					// Without one, a start screen takes precedence, and otherwise the button
					// becomes an "X" that returns to scanning.
					closeButton.GetComponent<SDGUIButton>().selectedAction = ViewController.SDGUIAction.GoToDiscoverScene;
					closeButton.GetComponent<UISprite>().spriteName = "nav_arrow";
					isCloseButton = false;
				}
				else if (AppController.Instance.hasStartScreen) {
					closeButton.GetComponent<SDGUIButton>().selectedAction = ViewController.SDGUIAction.GoToStartScene;
					closeButton.GetComponent<UISprite>().spriteName = "nav_arrow";
					isCloseButton = false;
				} else {
					closeButton.GetComponent<SDGUIButton>().selectedAction = ViewController.SDGUIAction.Scan;
					closeButton.GetComponent<UISprite>().spriteName = "X";
					isCloseButton = true;
				}
			}
			
			HideCloseButton();
			HideScale();
			
			//if there are no logo, we'll move the product name a bit upward
			if (!AppController.Instance.useBrandLogo) {
				// Moves the product name up when no brand logo will occupy the space above it.
				transform.Find("AR/HeaderText").GetComponent<UIAnchor>().relativeOffset = new Vector2(0f, -0.055f);
			}
			
			brandTexture = transform.Find("AR/BrandLogo").GetComponent<UITexture>();
			
			HideBrandLogo();
			
			infoButton = transform.Find("AR/InfoButton").gameObject;
			infoButton.SetActive(false);
		}
		
		// Runs in every scene, not only the AR scene, so the header and scale text always start
		// empty.
		HideProductName();
	}
	
	public void ToggleInfoButton (bool isEnabled) {
		infoButton.SetActive(isEnabled);
	}
	
	public void ShowProductName () {
		var productNameGO = transform.Find("AR/HeaderText").gameObject;
		if (productNameGO!=null && productNameGO.GetComponent<UILabel>() != null) {
			// A negative currentProductIndex is clamped to 0, so the first product's name is used.
			// The name is shown only while a track target is set.
			if (AssetController.Instance.productList[Mathf.Max(AssetController.Instance.currentProductIndex, 0)].ContainsKey("name") && AssetController.Instance.currentTrackTarget != null) {
				productNameGO.GetComponent<UILabel>().text = AssetController.Instance.productList[Mathf.Max(AssetController.Instance.currentProductIndex, 0)]["name"].ToString().ToUpper();
			}	else {
				productNameGO.GetComponent<UILabel>().text = string.Empty;
			}
		}
		
		ShowScale();
	}
	
	public void HideProductName () {
		var productNameGO = transform.Find("AR/HeaderText").gameObject;
		if (productNameGO!=null && productNameGO.GetComponent<UILabel>() != null) {
			productNameGO.GetComponent<UILabel>().text = string.Empty;
		}
		
		HideScale();
	}
	
	private void ShowScale () {
		var scaleGO = transform.Find("AR/ScaleText").gameObject;
		if (scaleGO!=null && scaleGO.GetComponent<UILabel>() != null) {
			// The scale is shown only when the model is scaled down, the user scale is exactly 1,
			// and the product allows it. For example, a base scale of 0.05 gives 1/0.05 = 20 and
			// the text "IN 1/20 SCALE", while 0.3 rounds 3.33 to "IN 1/3 SCALE".
			if (AssetController.Instance.currentBaseScale < 1f && AssetController.Instance.currentAssetScale == 1f && AssetController.Instance.GetCurrentVisualProduct().showScale)
				scaleGO.GetComponent<UILabel>().text = "IN 1/"+Mathf.RoundToInt(1f / AssetController.Instance.currentBaseScale).ToString() + " SCALE";
			else
				scaleGO.GetComponent<UILabel>().text = string.Empty;
		}
	}
	
	private void HideScale () {
		var scaleGO = transform.Find("AR/ScaleText").gameObject;
		if (scaleGO!=null && scaleGO.GetComponent<UILabel>() != null) {
			scaleGO.GetComponent<UILabel>().text = string.Empty;
		}
	}
	
	public void ShowCloseButton () {
		if (closeButton!=null && isCloseButton)
			closeButton.SetActive(true);
	}
	
	public void HideCloseButton () {
		if (closeButton!=null && isCloseButton)
			closeButton.SetActive(false);
	}
	
	public void ShowBackButton () {
		if (closeButton!=null && !isCloseButton)
			closeButton.SetActive(true);
	}
	
	public void HideBackButton () {
		if (closeButton!=null && !isCloseButton)
			closeButton.SetActive(false);
	}
	
	/// <summary>
	/// True means info is opening, so everything in the overlay is hidden. False restores it. Only
	/// the button method that matches isCloseButton has any effect.
	/// </summary>
	public void ToggleInfo (bool isShowing) {
		if (isShowing) {
			HideProductName();
			HideCloseButton();
			HideBackButton();
			HideBrandLogo();
		} else {
			ShowProductName();
			ShowCloseButton();
			ShowBackButton();
			ShowBrandLogo();
		}
	}
	
	public void ShowBrandLogo () {
		if (brandTexture!=null) {
			if (AssetController.Instance.brandLogo==null) {
				// Only one wait coroutine runs at a time. Repeated calls while waiting only log.
				if (!waitingForLogo) {
					waitingForLogo=true;
					StartCoroutine("WaitForBrandLogo");
				} else {
					Debug.Log("Already waiting for brand logo, returning");
				}
				return;
			}
			
			brandTexture.mainTexture = AssetController.Instance.brandLogo;
			
			if (brandTexture.mainTexture == null) {
				Debug.Log("brandTexture.mainTexture == null, returning...");
				brandTexture.gameObject.SetActive(false);
				return;
			}
			
			Debug.Log("Brand logo set correctly!");
			
			brandTexture.mainTexture.wrapMode = TextureWrapMode.Clamp;
			
			brandTexture.gameObject.SetActive(true);
		
			int xSize = 300;
			int ySize = 100;
			
			// Fits the texture inside a 300×100 box and keeps its aspect ratio by using the
			// smaller of the two ratios. For example, a 600×100 texture gives 0.5 against 1, so
			// the size is 300×50. A 200×200 texture gives 1.5 against 0.5, so the size is 100×100.
			if ((float)xSize/(float)brandTexture.mainTexture.width < (float)ySize/(float)brandTexture.mainTexture.height) {
				
				float ratio = (float)xSize/(float)brandTexture.mainTexture.width;
				
				brandTexture.width = xSize;
				brandTexture.height = Mathf.RoundToInt(brandTexture.mainTexture.height * ratio);	
			} else {
				
				float ratio = (float)ySize/(float)brandTexture.mainTexture.height;
				
				brandTexture.height = ySize;
				brandTexture.width = Mathf.RoundToInt(brandTexture.mainTexture.width * ratio);
			}
			
			brandTexture.transform.localScale = new Vector3(1,1,1);
		}
	}
	
	public void HideBrandLogo () {
		if (brandTexture!=null) {
			// Clearing the flag makes WaitForBrandLogo's loop end, so hiding also cancels a
			// pending show.
			waitingForLogo=false;
			brandTexture.gameObject.SetActive(false);
		}
	}
	
	IEnumerator WaitForBrandLogo () {
		
		while (waitingForLogo) {
			yield return new WaitForEndOfFrame();
			// Checks the flag again so that a hide during the frame is respected. The flag is
			// cleared before ShowBrandLogo runs, which ends this loop.
			if (AssetController.Instance.brandLogo!=null && waitingForLogo) {
				waitingForLogo=false;
				ShowBrandLogo();
			}
		}
	}
}
