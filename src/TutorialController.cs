/*
 * Runs a staged tutorial whose stage is saved in PlayerPrefs and loaded once the AR scene's
 * content controller exists. SetProgress applies a stage's input permissions, buttons and hint
 * text, but only for first-time users, who also have each stage saved. Update waits until the last
 * text swap plus a short pause, then calls TrackProgress, which reads tracking, rotation, position
 * and touch count from AssetController to pick the next stage. Text swaps are queued through one
 * fade coroutine, and progressSet stays false until it finishes so a stage cannot advance twice.
 */
using UnityEngine;
using System.Collections;

public class TutorialController : MonoBehaviour 
{
	public enum TutorialStage
	{
		/// <summary>
		/// The numbers are stored in PlayerPrefs, so renumbering would remap saved progress.
		/// </summary>
		ScanMarker = 1,
		ShowTutorialStart = 2,
		MoveAround = 3,
		RotateProduct = 4,
		MoveProduct = 5,
		Finished = 6
	}
	
	private static TutorialController instance;
	public static TutorialController Instance
	{
		get { return instance; }
	}

	public UILabel tutorialTextLabel;
	public TutorialStage currentStage;
	private bool stageLoaded;
	private float fadeSpeed = 2;
	private float stageDoneWaitDuration = 0.5f;
	private float stageDoneTime;
	private bool changingText;
	
	private float moveAroundDuration = 5;
	private float moveAroundStartTime;
	private float finishedTime;
	
	private float rotateProductAmountAngle = 5;
	private float moveProductAmount = 0.01f;
	
	private bool initialised;
	private bool progressSet;
	private bool firstTime;

	private UIAnchor labelAnchor;
	private bool labelRaised;

	private bool textHidden;
	
	void Awake() {
		instance = this;
		Initialise();

		changingText = false;
	}

	void Initialise(){
		// Runs each frame from Update until the AR scene and its content controller are ready, and
		// only then loads the stage.
		if(Application.loadedLevelName == AppController.arSceneName && ViewController.Instance != null && ViewController.Instance.contentCtrl != null ){
			tutorialTextLabel = ViewController.Instance.contentCtrl.tutorialLabel;
			LoadStage();
			initialised = true;
		}
	}
	
	void LoadStage(){
		// Defaults to ScanMarker when nothing is saved. A saved number outside 1 to 6 gives a
		// value that no branch of SetProgress matches.
		currentStage = (TutorialStage) PlayerPrefs.GetInt("TutorialStage",(int)TutorialStage.ScanMarker);
		stageLoaded = true;
		// Users who have finished, or who are not forced through the tutorial, restart at
		// ScanMarker with firstTime false. For them SetProgress changes only the text, not
		// permissions or saved progress.
		if (currentStage == TutorialStage.Finished || !AppController.Instance.useForcedTutorial){
			firstTime = false;
			SetProgress(TutorialStage.ScanMarker);
		}
		else{
			firstTime = true;
			SetProgress(currentStage);
		}
			
	}
	
	void Update() {

		if(!initialised) {
			Initialise();
		}

		CheckForMini();


		// stageDoneTime is set partway through each text fade, so progress checks pause for 0.5 s
		// around every stage change.
		if (Application.loadedLevelName == AppController.arSceneName && Time.timeSinceLevelLoad > stageDoneTime + stageDoneWaitDuration) 
		{
			TrackProgress();
			if(labelAnchor == null) {
				labelAnchor = ViewController.Instance.contentCtrl.transform.Find("AR/Tutorial/Label").GetComponent<UIAnchor>();
			}
			else {
				// The label is raised to 0.23 while swatches show, or when not scanning and
				// nothing is tracked, and lowered to 0.02 otherwise. labelRaised keeps the offset
				// from being rewritten every frame.
				if(ViewController.Instance.actionsCtrl.colorSwatchesVisible || (!AppController.Instance.scanMode && AssetController.Instance.currentTrackTarget == null)) {
					if(labelRaised == false) {
						labelRaised = true;
						labelAnchor.relativeOffset  = new Vector2(0.0f,0.23f);				
					}
				}
				else {
					if(labelRaised == true) {
						labelRaised = false;
						labelAnchor.relativeOffset = new Vector2(0.0f,0.02f);
					}
				}
			}
		}
	}
	
	
	void SaveStage(){
		PlayerPrefs.SetInt("TutorialStage" , (int) currentStage);
	}
	
	public void SetProgress (TutorialStage newStage) 
	{
		// Cleared here and set back only when the fade coroutine ends, which holds TrackProgress
		// at this stage until then.
		progressSet = false;
		currentStage = newStage;
		
		if (firstTime) 
			SaveStage ();
			
		if (currentStage == TutorialStage.ScanMarker)
		{
			if (firstTime) {
				AppController.Instance.useProductMovement = false;
				AppController.Instance.useProductRotation = false;
				AppController.Instance.useProductScaling = false;
				ViewController.Instance.HideProductRelatedButtons();
			}
			
			SetTutorialText (ViewController.tutorialText1);
		}
		else if ( currentStage == TutorialStage.MoveAround )
		{
			if ( firstTime )
			{//we make sure all stuff is off during this stage:
				AppController.Instance.useProductMovement = false;
				AppController.Instance.useProductRotation = false;
				AppController.Instance.useProductScaling = false;
				ViewController.Instance.HideProductRelatedButtons();
			}
			
			SetTutorialText(ViewController.tutorialText2);
		}
		else if ( currentStage == TutorialStage.RotateProduct )
		{
			if (firstTime)
			{
				AppController.Instance.useProductRotation = true;
				AppController.Instance.useProductMovement = false;
				AppController.Instance.useProductScaling = false;
				ViewController.Instance.HideProductRelatedButtons();
			}
			
			SetTutorialText(ViewController.tutorialText3);
		}
		else if ( currentStage == TutorialStage.MoveProduct )
		{
			if (firstTime)
			{
				AppController.Instance.useProductMovement = true;
				AppController.Instance.useProductRotation = true;
				AppController.Instance.useProductScaling = false;
				
				ViewController.Instance.HideProductRelatedButtons();
			}
			
			SetTutorialText(ViewController.tutorialText4);
		}
		else if ( currentStage == TutorialStage.Finished )
		{
			if (firstTime)
			{
				AppController.Instance.useProductMovement = true;
				AppController.Instance.useProductRotation = true;
				AppController.Instance.useProductScaling = true;
				ViewController.Instance.ToggleTutorialEnd(true);
				
				if (AssetController.Instance.currentTrackTarget != null) //show product buttons if we already have one loaded
					ViewController.Instance.ShowProductRelatedButtons();
			}
			
			SetTutorialText(string.Empty);
			
		}
		else if ( currentStage == TutorialStage.ShowTutorialStart )
		{
			if (firstTime)
			{
				AppController.Instance.useProductMovement = false;
				AppController.Instance.useProductRotation = false;
				AppController.Instance.useProductScaling = false;
				ViewController.Instance.HideProductRelatedButtons();
				
				ViewController.Instance.ToggleTutorialStart(  true );
				
				
				SetTutorialText(string.Empty);
			}
			else
				SetProgress(TutorialStage.MoveAround); //skip to next
		}
	}
	
	void SetTutorialText (string newText)
	{
		StartCoroutine ( ChangeTutorialText ( newText ) );
	}
	
	/// <summary>
	/// changingText queues calls so that swaps run one after another. With fadeSpeed 2, fading out
	/// at triple speed takes about 1/6 s from alpha 1, and fading in takes about 0.5 s. The swap
	/// also waits for product data to finish loading.
	/// </summary>
	IEnumerator ChangeTutorialText ( string newText )
	{
		while ( changingText )
		{
			yield return new WaitForEndOfFrame();
		}
		
		changingText = true;
		
		if ( tutorialTextLabel != null )
		{
			while ( tutorialTextLabel.alpha > 0 )
			{
				tutorialTextLabel.alpha = Mathf.Clamp01 ( tutorialTextLabel.alpha - Time.deltaTime * fadeSpeed * 3 );
				yield return new WaitForEndOfFrame();
			}
			
			while (AssetController.Instance.loadingProductData)
			{
				yield return new WaitForEndOfFrame();
			}
			
			stageDoneTime = Time.timeSinceLevelLoad;
			while ( Time.timeSinceLevelLoad < stageDoneTime + stageDoneWaitDuration )
			{
				yield return new WaitForEndOfFrame();
			}

			tutorialTextLabel.text = newText;
			while ( tutorialTextLabel.alpha < 1 )
			{
				tutorialTextLabel.alpha = Mathf.Clamp01 ( tutorialTextLabel.alpha + Time.deltaTime * fadeSpeed );
				yield return new WaitForEndOfFrame();
			}
		}
		
		changingText = false;
		// Set even when there is no label, so progress can still advance.
		progressSet = true;
	}

	void HideTutorialText(){
		tutorialTextLabel.enabled = false;
		textHidden = true;
	}

	void ShowTutorialText(){
		tutorialTextLabel.enabled = true;
		textHidden = false;
	}

	/// <summary>
	/// Hides the hint while the product is mini and shows it again afterwards. textHidden makes
	/// TrackProgress stop advancing in the meantime.
	/// </summary>
	void CheckForMini(){
		if(AssetController.Instance.isProductMini && !textHidden){
			HideTutorialText();
		}
		else if(!AssetController.Instance.isProductMini && textHidden){
			ShowTutorialText();
		}

	}
	
	void TrackProgress ()
	{
		// Waits for a tracked target, a finished text swap, loaded data and visible text. Losing
		// the target hides the text. ShowTutorialStart and Finished are never advanced here.
		if ( AssetController.Instance.currentTrackTarget == null || !progressSet || AssetController.Instance.loadingProductData || textHidden ) //wait until labels are set
		{
			if ( AssetController.Instance.currentTrackTarget == null && !textHidden){
				HideTutorialText ();
			}
			return;
		}
		else if ( AssetController.Instance.currentTrackTarget != null && textHidden ) {
			ShowTutorialText();
		}
		
		//check start:
		if ( currentStage == TutorialStage.ScanMarker )
		{
			SetProgress(TutorialStage.ShowTutorialStart );
		}
		else if ( currentStage == TutorialStage.MoveAround )
		{
			// 0 marks a timer that has not started. It is set once and never reset, so entering
			// MoveAround again does not restart the 5 s wait.
			if ( moveAroundStartTime == 0 ) //should happen at the first frame after labels have been set
			{
				moveAroundStartTime = Time.timeSinceLevelLoad;
			}
			
			if ( Time.timeSinceLevelLoad > moveAroundStartTime + moveAroundDuration ) 
			{
				// A returning user counts as having rotated when y is more than 5 away from 180,
				// so 170 counts. Such a user goes straight to Finished if the product has moved
				// more than 0.01, and to MoveProduct otherwise. First-time users always go to
				// RotateProduct.
				if ( !firstTime && ( Mathf.Abs(AssetController.Instance.currentAssetRotation.y - 180) > rotateProductAmountAngle ) )
				{ //if he has done some rotating before finishing moveAroundStage (skip rotation if so)
					if ( AssetController.Instance.desiredPosition.magnitude > moveProductAmount )
					{
						SetProgress(TutorialStage.Finished);
					}
					else //He has rotated but hasn't moved, this is your last chance (move product)
					{
						SetProgress(TutorialStage.MoveProduct);
					}
				}
				else //Can't skip, must rotate (together with(in the case of this instance) or after moving
				{
					SetProgress(TutorialStage.RotateProduct);
				}
			}
		}
		else if ( currentStage == TutorialStage.RotateProduct )
		{
			if ( ( Mathf.Abs(AssetController.Instance.currentAssetRotation.y - 180) > rotateProductAmountAngle ) )
			{
				// Finishing early also needs all fingers off the screen, so a drag still in
				// progress leads to MoveProduct instead.
				if ( !firstTime && ( AssetController.Instance.desiredPosition.magnitude > moveProductAmount ) && Input.touchCount == 0 ) //if he has done some moving before finishing rotating stage (skip rotation if so)
				{
					SetProgress(TutorialStage.Finished);
				}
				else //can't skip, must move product
				{
					SetProgress(TutorialStage.MoveProduct);
				}
			}
		}
		else if ( currentStage == TutorialStage.MoveProduct )
		{
			//quick end tutorial if user has moved product:
			if ( AssetController.Instance.desiredPosition.magnitude > moveProductAmount && Input.touchCount == 0) //need to make sure he has released his touch on the screen 
			{
				SetProgress(TutorialStage.Finished);
			}
		}
	}
}
