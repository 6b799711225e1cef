/*
 * Drives one UI panel whose setup depends on the loaded scene. In the discover and start scenes,
 * Init only opens a web view at a URL picked from saved state. In the AR scene, Init looks up
 * child objects under "AR/..." into fields and hides most of them; public toggles then show or
 * hide them on request. Coroutines started by string name (so the matching StopCoroutine calls can
 * end them) copy keyboard text into the trial-ID labels and the composer, and animate the loading
 * screen, scanline and share arrow. Update eases the loading bar toward a target built from
 * loadingStage and currentDownloadProgress, which SetARLoaderVisibility resets.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SDGUIContentPanelController : SDGUIPanelController
{
	public GameObject productLoader = null;
	private GameObject screenshot = null;
	private GameObject flash = null;
	
	private GameObject horizontalFillObj = null;
	/// <summary>
	/// Which loading phase the bar is in (0–3). UpdateHorizontalFill maps each phase to its own
	/// slice of the bar.
	/// </summary>
	private int loadingStage = 0;
	/// <summary>
	/// Progress within the current loading stage, expected in 0..1. Set from outside, and reset to
	/// 0 by SetARLoaderVisibility when the stage changes.
	/// </summary>
	public float currentDownloadProgress = 0;
	/// <summary>
	/// Gates UpdateHorizontalFill in Update, so the bar only animates while the loader is shown.
	/// </summary>
	private bool loaderVisible = false;
	private GameObject scanline = null;
	
	private GameObject focusObj = null;
	private GameObject productArrows = null;
	
	public UILabel tutorialLabel = null;
	private GameObject arTutorialEnd = null;
	private GameObject arTutorialStart = null;
	
	private GameObject dynamicMarkerHelp = null;
	
	private GameObject shareComposer = null;
	private GameObject shareComposerLoader = null;
	public string composerText = null;
	/// <summary>
	/// True while AnimateScanline runs, so ToggleScanline does not start a second copy.
	/// </summary>
	private bool scanlineAnimating = false;
	private UILabel tipsText = null;
	
	public AnimationCurve shareArrowAnimCurve = null;
	
	private GameObject infoBG = null;
	
	private UILabel textAreaLabel = null;
	
	/// <summary>
	/// Records whether the "l" cursor is currently appended to the composer label, so it can be
	/// removed exactly once when typing stops.
	/// </summary>
	private bool typerShowing = false;
	
	private GameObject twitterButton = null;
	private GameObject fbButton = null;
	
	/// <summary>
	/// Last submitted trial ID. While the keyboard is empty, its characters are redrawn in the four
	/// labels after a failed check.
	/// </summary>
	private string previousID = string.Empty;
	private GameObject trialIDPopup = null;
	private UILabel trialLabel1 = null;
	private UILabel trialLabel2 = null;
	private UILabel trialLabel3 = null;
	private UILabel trialLabel4 = null;
	private UILabel trialErrorLabel = null;
	private string keyboardText = string.Empty;
	
	private GameObject cameraButton = null;
	private UISprite cameraButtonSprite = null;
	private int frameQualityLvl = 0;
	
	private GameObject miniScaleHelp = null;
	private UISprite miniScaleProgress = null;
	private UISprite miniScaleProgressBG = null;
	private UISprite miniScaleProgressOutline = null;
	private UILabel miniScaleLabel = null;
	
	private bool toggleTrialIDPopup = false;
	
	private GameObject loadingScreen = null;
	public AnimationCurve slideCurve = null;
	
	public override void Init()
	{
		base.Init();
		
		// URL priority in the discover scene: the first matching condition wins. configAction is
		// cleared after use, so a config-driven page opens only once.
		if(Application.loadedLevelName == AppController.discoverSceneName)
		{
			String productID = AssetController.Instance.GetIDByIndex(AssetController.Instance.currentProductIndex);
			// One application name takes a separate branch. It prefers the last visited path and
			// opens the start page instead of the menu root.
			if(AppController.Instance.applicationName == "Jalrovex")
			{
				if(NetworkController.Instance.lastPath != string.Empty)
				{
					Debug.Log("Opening url based on: last path");
					ViewController.Instance.OpenWebView(NetworkController.webViewURLPrefix+NetworkController.Instance.lastPath);
				}
				else if(AppController.Instance.configAction != string.Empty)
				{
					Debug.Log("Opening url based on: config action");
					ViewController.Instance.OpenWebView(NetworkController.webViewURLPrefix+AppController.Instance.configAction);
					AppController.Instance.configAction = string.Empty;
				}
				else if(productID != string.Empty && NetworkController.parentMenu != string.Empty)
				{
					Debug.Log("Opening url based on: parent menu and id");
					ViewController.Instance.OpenWebView(NetworkController.webViewURLPrefix+NetworkController.webViewURLProduct+NetworkController.parentMenu+"/"+productID);
				}
				else
				{
					Debug.Log("Opening url based on: start page");
					ViewController.Instance.OpenWebView(NetworkController.webViewURLPrefix+"/startpage");
				}
			}
			else
			{
				// The preference defaults to 1 when missing. On the first run, the help page opens
				// and the flag flips to 0, so later runs skip this branch.
				if(PlayerPrefs.GetInt("FirstTimeRunning",1)==1)
				{
					PlayerPrefs.SetInt("FirstTimeRunning", 0);
					ViewController.Instance.OpenWebView(NetworkController.webViewURLPrefix+"/help?firsttime=true");
				}
				else if(AppController.Instance.configAction != string.Empty)
				{
					ViewController.Instance.OpenWebView(NetworkController.webViewURLPrefix+AppController.Instance.configAction);
					AppController.Instance.configAction = string.Empty;
				}
				else if(productID != string.Empty && NetworkController.parentMenu != string.Empty)
				{
					ViewController.Instance.OpenWebView(NetworkController.webViewURLPrefix+NetworkController.webViewURLProduct+NetworkController.parentMenu+"/"+productID);
				}
				else
				{
					ViewController.Instance.OpenWebView(NetworkController.webViewURLPrefix+NetworkController.webViewURLMenuRoot);
				}
			}
		}
		else if(Application.loadedLevelName == AppController.arSceneName)
		{
			productLoader = transform.Find("AR/Loading").gameObject;
			
			horizontalFillObj = transform.Find("AR/Loading/HorizontalFill").gameObject;
			
			tipsText = transform.Find("AR/Loading/Tips/TipText").GetComponent<UILabel>();
			
			// The camera button sprite must be found before ToggleCameraButton runs, because that
			// method sets its color. focusObj is still null here, so the marker-text update inside
			// is skipped.
			cameraButton = transform.Find("AR/CameraButton").gameObject;
			cameraButtonSprite = cameraButton.transform.Find("Button").GetComponent<UISprite>();
			ToggleCameraButton(false);
			
			tutorialLabel = transform.Find("AR/Tutorial/Label").gameObject.GetComponent<UILabel>();

			arTutorialEnd = transform.Find("AR/Tutorial/End").gameObject;
			arTutorialStart = transform.Find("AR/Tutorial/Start").gameObject;
			
			InitialiseTutorialPanelTexts();
			
			ToggleTutorialEnd(false);
			ToggleTutorialStart(false);
			
			miniScaleProgress = transform.Find("AR/MiniScaleHelp/Anchor/Progress").GetComponent<UISprite>();
			miniScaleProgressOutline = transform.Find("AR/MiniScaleHelp/Anchor/ProgressOutline").GetComponent<UISprite>();
			miniScaleProgressBG = transform.Find("AR/MiniScaleHelp/Anchor/ProgressBG").GetComponent<UISprite>();
			miniScaleLabel = transform.Find("AR/MiniScaleHelp/Anchor/Label").GetComponent<UILabel>();
			
			miniScaleHelp = transform.Find("AR/MiniScaleHelp").gameObject;
			miniScaleHelp.SetActive(false);
			
			infoBG = transform.Find("AR/InfoBG").gameObject;
			infoBG.SetActive(false);
		
			shareComposer = transform.Find("AR/ShareComposer").gameObject;
			shareComposer.SetActive(false);
			
			// Runs after productLoader and tipsText are assigned, since it activates the loader
			// and writes a tip.
			SetARLoaderVisibility(false);
			
			productArrows = transform.Find("AR/ProductArrows").gameObject;
			productArrows.SetActive(false);
			
			screenshot = transform.Find("AR/Screenshot").gameObject;
			// Reparents the screenshot from the AR subtree to directly under this panel before
			// hiding it.
			screenshot.transform.parent = transform;
			screenshot.SetActive(false);
			
			trialIDPopup = transform.Find("AR/TrialID").gameObject;
			trialLabel1 = trialIDPopup.transform.Find("Char1").GetComponent<UILabel>();
			trialLabel2 = trialIDPopup.transform.Find("Char2").GetComponent<UILabel>();
			trialLabel3 = trialIDPopup.transform.Find("Char3").GetComponent<UILabel>();
			trialLabel4 = trialIDPopup.transform.Find("Char4").GetComponent<UILabel>();
			trialErrorLabel = trialIDPopup.transform.Find("Error").GetComponent<UILabel>();
			ToggleTrialIDPopup(false);
			
			loadingScreen = transform.Find("AR/LoadingScreen").gameObject;
			
			// Either animates the loading screen off to the left after a delay, or hides it at
			// once.
			if(AppController.Instance.useSlidingLoadingScreen)
				StartCoroutine("SlideOffLoadingScreen");
			else
				loadingScreen.SetActive(false);
			
			// ToggleFocus(true) also decides the camera button and the marker text from the app's
			// scan settings.
			focusObj = transform.FindChild("AR/Focus").gameObject;
			ToggleFocus(true);
		}
		else if(Application.loadedLevelName == AppController.startSceneName)
		{
			if(PlayerPrefs.GetInt("FirstTimeRunning",1)==1)
			{
				PlayerPrefs.SetInt("FirstTimeRunning", 0);
				ViewController.Instance.OpenWebView(NetworkController.webViewURLPrefix+NetworkController.webViewURLStartScreen+"?firsttime=true");
			}
			else
			{
				ViewController.Instance.OpenWebView(NetworkController.webViewURLPrefix+NetworkController.webViewURLStartScreen);
			}
		}
	}
	
	/// <summary>
	/// Waits 0.75 s, then slides the loading screen left by slideCurve(t) × screen width. t
	/// advances at twice real time, so the slide takes about 0.5 s (about 30 frames at 60 fps). The
	/// object is then deactivated.
	/// </summary>
	private IEnumerator SlideOffLoadingScreen()
	{
		yield return new WaitForSeconds(0.75f);
		
		Vector3 startPos = loadingScreen.transform.localPosition;
		float timeElapsed = 0;
		
		while(timeElapsed < 1)
		{
			loadingScreen.transform.localPosition = startPos - new Vector3(slideCurve.Evaluate(timeElapsed) * Screen.width, 0, 0);
			
			timeElapsed += Time.deltaTime * 2;
			yield return new WaitForEndOfFrame();
		}
		
		
		loadingScreen.SetActive(false);
		
		yield break;
	}
	
	public void SlideLoadingScreen()
	{
		StartCoroutine("SlideOnLoadingScreen");
	}
	
	/// <summary>
	/// Mirror of SlideOffLoadingScreen: it reactivates the screen and slides it right by the same
	/// curve over about 0.5 s. It leaves the screen active at the end.
	/// </summary>
	private IEnumerator SlideOnLoadingScreen()
	{
		loadingScreen.SetActive(true);
		
		Vector3 startPos = loadingScreen.transform.localPosition;
		float timeElapsed = 0;
		
		while(timeElapsed < 1)
		{
			loadingScreen.transform.localPosition = startPos + new Vector3(slideCurve.Evaluate(timeElapsed) * Screen.width, 0, 0);
			
			timeElapsed += Time.deltaTime * 2;
			yield return new WaitForEndOfFrame();
		}
	}
	
	public void ShowMiniScaleHelp()
	{
		if(miniScaleHelp != null)
		{
			miniScaleHelp.SetActive(true);
			
			miniScaleProgress.transform.gameObject.SetActive(true);
		}
	}
	
	public void HideMiniScaleHelp()
	{
		if(miniScaleHelp != null)
		{
			miniScaleHelp.SetActive(false);
			
			miniScaleProgress.transform.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Inverts the input so the ring empties as progress grows. For example, 0.25 gives fillAmount
	/// 0.75. The outline is kept in step with the progress ring.
	/// </summary>
	public void UpdateMiniScaleHelp(float percentage)
	{
		percentage = -percentage+1.0f;
		
		if(miniScaleProgress != null)
		{
			miniScaleProgress.fillAmount = percentage;
			miniScaleProgressOutline.fillAmount = percentage;
		}
	}
	
	/// <summary>
	/// Also resets the button tint to white, clearing any SetFrameQuality color.
	/// </summary>
	public void ToggleCameraButton(bool isEnabled)
	{
		cameraButton.SetActive(isEnabled);
		
		if(isEnabled && focusObj != null)
		{
			focusObj.transform.Find("FindMarkerText").GetComponent<UILabel>().text = ViewController.Instance.createMarkerText;
		}
		
		cameraButtonSprite.color = Color.white;
	}
	
	/// <summary>
	/// Tints the camera button by level, using 100/255 ≈ 0.39 for the reduced channels: 3 reddish
	/// (1, 0.39, 0.39), 2 yellowish (1, 1, 0.39), 1 greenish (0.39, 1, 0.39), 0 white. Any other
	/// value leaves the current color.
	/// </summary>
	public void SetFrameQuality(int qualityLvl)
	{
		float alpha = 100;
		if(qualityLvl == 0)
			cameraButtonSprite.color = Color.white;
		else if(qualityLvl == 3)
			cameraButtonSprite.color = new Color(1.0f, alpha/255.0f, alpha/255.0f);
		else if(qualityLvl == 2)
			cameraButtonSprite.color = new Color(1.0f, 1.0f, alpha/255.0f);
		else if(qualityLvl == 1)
			cameraButtonSprite.color = new Color(alpha/255.0f, 1.0f, alpha/255.0f);
	}
	
	/// <summary>
	/// Opening shows the keyboard if it is hidden, empties its text, clears trialCanceled and
	/// starts the label-sync coroutine. Closing hides the keyboard and stops that coroutine.
	/// </summary>
	public void ToggleTrialIDPopup(bool isEnabled)
	{
		toggleTrialIDPopup = isEnabled;
		
		trialIDPopup.SetActive(isEnabled);
		
		if(isEnabled)
		{
			trialErrorLabel.text = string.Empty;
			
			if(!TouchScreenKeyboard.visible)
			{
				ViewController.Instance.ActivateAction(ViewController.SDGUIAction.ToggleKeyboard, string.Empty);
			}
			
			if(ViewController.Instance.keyboard != null)
				ViewController.Instance.keyboard.text = string.Empty;
			
			AssetController.Instance.trialCanceled = false;
			StartCoroutine("UpdateTrialPopupText");
		}
		else
		{
			if(TouchScreenKeyboard.visible)
			{
				ViewController.Instance.ActivateAction(ViewController.SDGUIAction.ToggleKeyboard, string.Empty);
			}
			
			StopCoroutine("UpdateTrialPopupText");
		}
	}
	
	/// <summary>
	/// Each frame until trialCanceled is set, copies up to four keyboard characters into the four
	/// labels. A missing position falls back to the matching character of previousID, or "_" if
	/// there is none.
	/// </summary>
	private IEnumerator UpdateTrialPopupText()
	{
		yield return new WaitForEndOfFrame();
		
		while(!AssetController.Instance.trialCanceled)
		{
			if(ViewController.Instance.keyboard != null)
			{
				keyboardText = ViewController.Instance.keyboard.text;
				
				//Assign letters
				//1st letter
				if(keyboardText.Length > 0)
				{
					// Typing a first character drops the remembered failed ID, so old characters
					// no longer fill the empty slots.
					previousID = string.Empty;
					
					trialLabel1.text = ViewController.Instance.keyboard.text[0].ToString();
				}
				else
				{
					if(previousID.Length > 0)
						trialLabel1.text = previousID[0].ToString();
					else
						trialLabel1.text = "_";
				}
				
				//2nd letter
				if(keyboardText.Length > 1)
					trialLabel2.text = ViewController.Instance.keyboard.text[1].ToString();
				else
				{
					if(previousID.Length > 1)
						trialLabel2.text = previousID[1].ToString();
					else
						trialLabel2.text = "_";
				}
				
				//3rd letter
				if(keyboardText.Length > 2)
					trialLabel3.text = ViewController.Instance.keyboard.text[2].ToString();
				else
				{
					if(previousID.Length > 2)
						trialLabel3.text = previousID[2].ToString();
					else
						trialLabel3.text = "_";
				}
				
				//4th letter
				if(keyboardText.Length > 3)
					trialLabel4.text = ViewController.Instance.keyboard.text[3].ToString();
				else
				{
					if(previousID.Length > 3)
						trialLabel4.text = previousID[3].ToString();
					else
						trialLabel4.text = "_";
				}
				
				// Input is capped at four characters by writing the prefix back to the keyboard,
				// so "ABCDE" becomes "ABCD".
				if(keyboardText.Length > 4)
					ViewController.Instance.keyboard.text = keyboardText.Substring(0,4);
				
			}
			else
			{
				Debug.Log("Keyboard is null");
			}
			
			yield return new WaitForEndOfFrame();
		}
	}
	
	/// <summary>
	/// With no argument, the ID is read from the labels, so unfilled slots contribute "_" (for
	/// example "AB__"). A rejected ID reopens the popup, which clears the error text, so the error
	/// is set afterwards.
	/// </summary>
	public void CheckForTrialID(string ID = "")
	{
		if(ID == string.Empty)
			ID = trialLabel1.text+trialLabel2.text+trialLabel3.text+trialLabel4.text;
		
		previousID = ID;
		
		if(AssetController.Instance.SetTrialID(ID))
			ToggleTrialIDPopup(false);
		else
		{
			ToggleTrialIDPopup(true);
			trialErrorLabel.text = "Invalid ID!";
		}
	}
	
	public void ToggleTutorialText(bool isEnabled)
	{
		TutorialController.Instance.tutorialTextLabel.gameObject.SetActive(isEnabled);
	}

	public void ToggleScanline(bool isEnabled)
	{
		isEnabled = false;
		
		// The scanline object is found lazily on first use and then cached.
		if(scanline == null)
			scanline = transform.Find("AR/ScanlinePanel/Scanline").gameObject;
		
		if(scanline != null)
		{
			scanline.SetActive(isEnabled);
			
			if(isEnabled && !scanlineAnimating)
			{
				StartCoroutine("AnimateScanline");
			}
			else
			{
				StopCoroutine("AnimateScanline");
				scanlineAnimating = false;
			}
		}
		else
		{
			Debug.Log("Scanline obj is null");
		}
	}
	
	/// <summary>
	/// Starts at y = 450 and moves down 100 units per second, jumping back to 450 once it passes
	/// -450. One sweep of 900 units takes about 9 seconds.
	/// </summary>
	private IEnumerator AnimateScanline()
	{
		scanlineAnimating = true;
		
		scanline.transform.localPosition = new Vector3(0, 450, 0);
		
		float scanlineSpeed = 100;
		
		while(scanline != null)
		{
			yield return new WaitForEndOfFrame();
			scanline.transform.localPosition = scanline.transform.localPosition - new Vector3(0, Time.deltaTime*scanlineSpeed,0);
			if(scanline.transform.localPosition.y < -450)
			{
				scanline.transform.localPosition = new Vector3(0, 450, 0);
			}
		}
		
		scanlineAnimating = false;
	}
	
	/// <summary>
	/// Opening hides the fullscreen screenshot, shows it in the composer, starts mirroring keyboard
	/// text and resets both login labels. Closing brings the screenshot back.
	/// </summary>
	public void ToggleShareComposer(bool isEnabled)
	{
		if(shareComposer != null)
		{
			shareComposer.SetActive(isEnabled);
	
			if(isEnabled)
			{
				screenshot.SetActive(false);
				SetComposerImage(AssetController.Instance.screenshotTexture);
				StartCoroutine("UpdateComposerText");
				
				ToggleTwitterLoader(false);
				ToggleFacebookLoader(false);
			}
			else
			{
				screenshot.SetActive(true);
				StopCoroutine("UpdateComposerText");
			}
		}
	}
	
	public void ToggleTwitterLoader(bool isEnabled)
	{
		if(isEnabled)
			shareComposer.transform.Find("Typing/TwitterButton/Label").GetComponent<UILabel>().text = "Logging in...";
		else
			shareComposer.transform.Find("Typing/TwitterButton/Label").GetComponent<UILabel>().text = "Twitter";
	}
	
	public void ToggleFacebookLoader(bool isEnabled)
	{
		if(isEnabled)
			shareComposer.transform.Find("Typing/FBButton/Label").GetComponent<UILabel>().text = "Logging in...";
		else
			shareComposer.transform.Find("Typing/FBButton/Label").GetComponent<UILabel>().text = "Facebook";
	}
	
	/// <summary>
	/// The button is looked up on first use and cached. Disabled uses the plain sprite with a grey
	/// tint (147/255 ≈ 0.58).
	/// </summary>
	public void ToggleTwitter(bool isEnabled)
	{
		if(twitterButton == null)
		{
			twitterButton = shareComposer.transform.Find("Typing/TwitterButton").gameObject;
		}
		
		if(isEnabled)
		{
			twitterButton.GetComponent<UISprite>().spriteName = "buttonTwitterEnabled";
			twitterButton.GetComponent<UISprite>().color = Color.white;
		}
		else
		{
			twitterButton.GetComponent<UISprite>().spriteName = "buttonTwitter";
			twitterButton.GetComponent<UISprite>().color = new Color(147/255.0f, 147/255.0f, 147/255.0f, 1);
		}
	}
	
	public void ToggleFacebook(bool isEnabled)
	{
		if(fbButton == null)
		{
			fbButton = shareComposer.transform.Find("Typing/FBButton").gameObject;
		}
		
		if(isEnabled)
		{
			fbButton.GetComponent<UISprite>().spriteName = "buttonFacebookEnabled";
			fbButton.GetComponent<UISprite>().color = Color.white;
		}
		else
		{
			fbButton.GetComponent<UISprite>().spriteName = "buttonFacebook";
			fbButton.GetComponent<UISprite>().color = new Color(147/255.0f, 147/255.0f, 147/255.0f, 1);
		}
	}
	
	/// <summary>
	/// Empty text or a single space shows a grey placeholder instead. composerText still stores the
	/// raw input in either case.
	/// </summary>
	public void SetInitialComposerText(string newText)
	{
		if(newText.Length == 0 || newText == " ")
		{
			shareComposer.transform.Find("Typing/TextArea/Text").GetComponent<UILabel>().text = "Write your message here...";
			shareComposer.transform.Find("Typing/TextArea/Text").GetComponent<UILabel>().color = Color.grey;
		}
		else
		{
			shareComposer.transform.Find("Typing/TextArea/Text").GetComponent<UILabel>().text = newText;
			shareComposer.transform.Find("Typing/TextArea/Text").GetComponent<UILabel>().color = Color.black;
		}
		composerText = newText;
	}
	
	/// <summary>
	/// Runs until ViewController is gone. While the keyboard is active, it copies keyboard text
	/// into composerText and the label and appends an "l" cursor. RoundToInt(time × 2) changes
	/// every half second, so the cursor blinks. When the keyboard is inactive or missing, any shown
	/// cursor is stripped once.
	/// </summary>
	private IEnumerator UpdateComposerText()
	{
		if(textAreaLabel == null)
			textAreaLabel = shareComposer.transform.Find("Typing/TextArea/Text").GetComponent<UILabel>();
		
		while(ViewController.Instance != null)
		{
			if(ViewController.Instance.keyboard != null)
			{
				if(ViewController.Instance.keyboard.active)
				{
					textAreaLabel.color = Color.black;
					
					composerText = ViewController.Instance.keyboard.text;
					
					textAreaLabel.text = composerText;
				
					if(Mathf.RoundToInt(Time.time * 2) % 2 == 0)
					{
						textAreaLabel.text += "l";
						typerShowing = true;
					}
					else
					{
						typerShowing = false;
					}
				}
				else
				{
					if(typerShowing)
					{
						textAreaLabel.text = textAreaLabel.text.Substring(0,textAreaLabel.text.Length-1);
						typerShowing = false;
					}
				}
			}
			else
			{
				if(typerShowing)
				{
					textAreaLabel.text = textAreaLabel.text.Substring(0,textAreaLabel.text.Length-1);
					typerShowing = false;
				}
			}
			
			yield return new WaitForEndOfFrame();
		}
	}
	
	public void SetComposerImage(Texture2D image)
	{
		if(shareComposer != null)
		{
			shareComposer.transform.FindChild("Typing/Screenshot").GetComponent<UITexture>().mainTexture = image;
		}
	}
	
	public void InitialiseTutorialPanelTexts()
	{
		arTutorialEnd.transform.Find("TitleLabel").GetComponent<UILabel>().text = ViewController.tutorialEndLabel;
		arTutorialEnd.transform.Find("SubtextLabel").GetComponent<UILabel>().text = ViewController.tutorialEndSubLabel;
		
		arTutorialStart.transform.Find("TitleLabel").GetComponent<UILabel>().text = ViewController.tutorialStartLabel;
		arTutorialStart.transform.Find("SubtextLabel").GetComponent<UILabel>().text = ViewController.tutorialStartSubLabel;
	}
	
	public void ToggleTutorialEnd(bool isEnabled)
	{
		if(arTutorialEnd != null)
			arTutorialEnd.SetActive(isEnabled);
	}
	
	public void ToggleTutorialStart(bool isEnabled)
	{
		if(arTutorialStart != null)
			arTutorialStart.SetActive(isEnabled);
	}
	
	/// <summary>
	/// Arrows are only shown while a track target exists and the app enables them. Hiding always
	/// goes through.
	/// </summary>
	public void ToggleProductArrows(bool isEnabled)
	{
		if(productArrows == null)
			productArrows = transform.FindChild("AR/ProductArrows").gameObject;
		
		if(productArrows != null)
		{
			if(isEnabled && AssetController.Instance.currentTrackTarget == null)
				return;
			
			if(isEnabled && !AppController.Instance.useProductArrows)
				return;
			
			productArrows.SetActive(isEnabled);
		}
	}
	
	
	public void StartShare()
	{
		StartCoroutine(ShareRoutine());
	}
	
	public void ToggleInfo(bool isEnabled)
	{
		infoBG.SetActive(isEnabled);
	}
	
	/// <summary>
	/// Moves the share arrow right at half the screen width per second, scaled by the curve
	/// evaluated at elapsed seconds, until its x reaches 260. It then restores the start position
	/// and closes the composer through ViewController.
	/// </summary>
	private IEnumerator ShareRoutine()
	{
		GameObject shareArrow = shareComposer.transform.Find("Typing/SendButton/ShareArrow").gameObject;
		
		float timeSpent = 0;	
		Vector3 initialPos = shareArrow.transform.localPosition;
		float shareArrowSpeed = Screen.width/2f;
		
		while(shareArrow.transform.localPosition.x < 260)
		{
			timeSpent += Time.deltaTime;
			
			shareArrow.transform.localPosition += new Vector3(Time.deltaTime*(shareArrowSpeed*shareArrowAnimCurve.Evaluate(timeSpent)),0,0);
			yield return new WaitForEndOfFrame();
		}
		
		shareArrow.transform.localPosition = initialPos;
		ViewController.Instance.ToggleShareComposer(false);
	}
	
	public void ToggleFocus(bool isEnabled)
	{
		if(focusObj == null)
		{
			focusObj = transform.FindChild("AR/Focus").gameObject;
		}
		
		if(focusObj != null)
		{
			// Enabling is ignored while a target is tracked, so the focus overlay never covers a
			// found marker.
			if(isEnabled && AssetController.Instance.currentTrackTarget != null)
				return;
			
			ToggleScanline(isEnabled);
			focusObj.SetActive(isEnabled);
			
			if(isEnabled)
			{
				// The camera button is shown only in dynamic-marker mode outside scan mode. The
				// same condition chooses the "create marker" text over "find marker".
				if(AppController.Instance.useDynamicMarker && !AppController.Instance.scanMode)
				{
					ToggleCameraButton(isEnabled);
				}
					
				
				if(!AppController.Instance.scanMode && AppController.Instance.useDynamicMarker)
				{
					focusObj.transform.Find("FindMarkerText").GetComponent<UILabel>().text = ViewController.Instance.createMarkerText;
				}
				else
				{
					focusObj.transform.Find("FindMarkerText").GetComponent<UILabel>().text = ViewController.Instance.findMarkerText;
				}

			}
			else
			{
				ToggleCameraButton(isEnabled);
			}
		}
		else
		{
			Debug.Log("Focusobj is null");
		}
	}
	
	/// <summary>
	/// Only acts in the AR scene. Showing with a new stage resets progress to 0, so the bar's next
	/// slice starts empty. Hiding zeroes the fill.
	/// </summary>
	public void SetARLoaderVisibility(bool showLoader, int stage = 0)
	{
		if(Application.loadedLevelName == AppController.arSceneName)
		{
			loaderVisible = showLoader;
			
			if(showLoader)
			{
				if(loadingStage != stage)
					currentDownloadProgress = 0;
				
				loadingStage = stage;
			}
			
			if(!showLoader && horizontalFillObj != null)
			{
				horizontalFillObj.GetComponent<UISprite>().fillAmount = 0;
			}
			
			productLoader.SetActive(showLoader);
			
			// Picks a random tip; the integer Random.Range excludes its upper bound, so every
			// index is valid. With no tips, the tips block is hidden.
			if(ViewController.Instance.tips.Count > 0)
			{
				tipsText.text = ViewController.Instance.tips[UnityEngine.Random.Range(0,ViewController.Instance.tips.Count)];
			}
			else
			{
				if(transform.Find("AR/Loading/Tips")!=null)
					transform.Find("AR/Loading/Tips").gameObject.SetActive(false);
			}
		}
	}
	
	private void Update()
	{
		if(horizontalFillObj != null && loaderVisible)
		{
			UpdateHorizontalFill();
		}
	}
	
	/// <summary>
	/// Stage targets: 0 → 0.3p, 1 → 0.3 + 0.4p, 2 → 0.7 + 0.25p, 3 → 1.0, and 0 for any other
	/// stage. For example, stage 1 with p = 0.5 targets 0.5. Lerp by deltaTime closes about 1/60 of
	/// the gap per frame at 60 fps, giving an eased approach.
	/// </summary>
	private void UpdateHorizontalFill()
	{
		float targetFillAmount = 0;
		float currentFillAmount = horizontalFillObj.GetComponent<UISprite>().fillAmount;
		
		if(loadingStage == 0)
			targetFillAmount = 0.3f*currentDownloadProgress;
		else if(loadingStage == 1)
			targetFillAmount = 0.3f + 0.4f*currentDownloadProgress;
		else if(loadingStage == 2)
			targetFillAmount = 0.7f + 0.25f*currentDownloadProgress;
		else if(loadingStage == 3)
			targetFillAmount = 1.0f;
		
		horizontalFillObj.GetComponent<UISprite>().fillAmount = Mathf.Lerp(currentFillAmount, targetFillAmount, Time.deltaTime);
	}
	
	public void ShowScreenshot()
	{
		if(screenshot!=null)
		{
			StartCoroutine(ShowScreenshotRoutine());
		}
	}
	
	/// <summary>
	/// Polls once per frame until the screenshot is saved. It then hides focus and shows the
	/// texture fullscreen at depth -2.
	/// </summary>
	private IEnumerator ShowScreenshotRoutine()
	{
		while(!AssetController.Instance.screenshotSaved)
		{
			yield return null;
		}
		
		ViewController.Instance.ToggleFocus(false);
		
		screenshot.SetActive(true);
		screenshot.transform.localScale = Vector3.one;
		
		UITexture screenshotTex = screenshot.GetComponent<UITexture>();
		
		screenshotTex.mainTexture = AssetController.Instance.screenshotTexture;
		
		screenshotTex.depth = -2;

		screenshotTex.width = Screen.width;
		screenshotTex.height = Screen.height;
	}
	
	/// <summary>
	/// Hiding the screenshot restores the focus overlay, which ToggleFocus skips if a target is
	/// tracked.
	/// </summary>
	public void HideScreenShot()
	{
		if(screenshot!=null)
		{
			screenshot.SetActive(false);
			
			ViewController.Instance.ToggleFocus(true);
		}
	}
}
