/*
 * Reads touches each frame, but only in the AR scene while a target is tracked and no touch hits
 * the UI layer, and turns them into rotation, lift-to-select, dragging, pinch scaling, tap toggles
 * or virtual walking, all pushed into AssetController. productSelected splits Update into two
 * modes: before selection it checks rotation, lift and scaling, and after selection it checks
 * dragging and release. The lift gesture builds selectionTouchBeganLocation, liftedAmount and the
 * running totals across frames, then stores movementStartOffsetWorldPosition for
 * CheckProductMovement to use. One instance is kept across scenes, and Init runs again on every
 * level load to find the AR camera.
 */
using UnityEngine;
using System.Collections;

public class TouchInputController : MonoBehaviour
{
	private static TouchInputController instance;
	public static TouchInputController Instance
	{
		get { return instance; }
	}
	
	//=============
	// for selection/deselection, and movement:
	private Vector2 selectionTouchBeganLocation;
	//=============
	// for gui/3d raycast checks:
	private float selectionTouchBeganTime;
	private float holdAreaForSelection;
	//============
	// for product selection wait:
	private float holdDurationForSelection = .9f;
	private GameObject arCamera;
	//===========
	// is product currently selected?
	public bool productSelected;
	//=============
	// for moving around after selection:
	private bool singleTouchStartedOnProduct;
	private Vector3 movementStartOffsetWorldPosition;
	//=============
	// debugging:
	public bool debugSelectProduct;
	//
	//
	// for jump hover:
	private float initialHeight = 5;
	private float hoverAmount = 2;
	// for rotation:
	private Vector3 previousRotation;
	
	// for scaling:
	private float scalingAmount;
	private float scalingStartMagnitude;

	// for detecting movement selection gesture:
	private float liftedAmount;
	private float totalX, totalY;
	private float requiredLiftToSelection = 20;

	// For product tap detection
	private Vector2 productTapStartLocation;
	private float productTapStartTime;

	private Vector2 virtualWalkingStartPos;
	
	/// <summary>
	/// A later copy removes only its own component and returns before taking the static slot, so
	/// the first instance stays the one used.
	/// </summary>
	void Awake( )
	{
		// First we check if there is another instance already
		if( instance != null )
		{
			Debug.Log ("TouchInputController found, destroying duplicate.");
			// If that is the case, we destroy this duplicate
			Destroy( this );
			return;
		}
		
		// Here we make sure our singleton stays alive throughout scenes,
		// so we can later access it from anywhere in the code
		DontDestroyOnLoad( this );
		
		// Assign singleton instance to this script
		instance = this;
	}
	
	void Start ()
	{
		Init ();
	}
	
	void OnLevelWasLoaded () 
	{
		Init ();
	}
	
	void Init () 
	{
		// On a 1080x1920 screen: (1080 + 1920/2) / 20 = (1080 + 960) / 20 = 102.
		holdAreaForSelection = ( Screen.width + Screen.height/2f ) / 20f;
		
		// arCamera is only looked up when the AR scene loads, so in other scenes it keeps its
		// earlier value or stays null.
		if ( Application.loadedLevelName == AppController.arSceneName )
		{
			arCamera = GameObject.Find("ARCamera");
			if (arCamera == null)
				Debug.Log ("Can't find ar camera!");
		}
	}
	
	
	/// <summary>
	/// Turns a raw screen delta into the direction the user sees for the current device
	/// orientation, with z always 0. In LandscapeLeft, for example, (3,5) becomes (-5,3). Any other
	/// orientation returns the delta unchanged.
	/// </summary>
	Vector3 FixTouchDeltaOrientation (Vector3 delta) {
		if (ViewController.Instance.currentOrientation == DeviceOrientation.PortraitUpsideDown) {
			return new Vector3(-delta.x,-delta.y);
		} else if (ViewController.Instance.currentOrientation == DeviceOrientation.LandscapeLeft) {
			return new Vector3(-delta.y,delta.x);
		} else if (ViewController.Instance.currentOrientation == DeviceOrientation.LandscapeRight) {
			return new Vector3(delta.y,-delta.x);
		}
		return delta;
	}
	
	
	void Update () 
	{
		//apply input checks only in the AR scene while a target is tracked
		if (Input.touches.Length > 0 && !IsTouchingGUI() && Application.loadedLevelName == AppController.arSceneName && AssetController.Instance.currentTrackTarget != null)
		{
			// Rotation runs before selection, and both read the same single touch, so one drag on
			// the model can rotate it and count toward the lift gesture in the same frame.
			if (!productSelected) //disable product manipulations until their selection is complete
			{
				if (AppController.Instance.useVirtualWalking)
				{
					// First check if inside product, then skip movement/rotation checks
					if (InsideProduct())
					{
						if (AppController.Instance.useProductScaling)
						{
							CheckProductScaling();
						}
						CheckVirtualWalking();
					}
					// Else check all interractions as usual
					else
					{
						if ( AppController.Instance.useProductRotation )
						{
							CheckProductRotateInput();
						}
						if ( AppController.Instance.useProductMovement )
						{
							CheckProductSelection();
						}
						if ( AppController.Instance.useProductScaling )
						{
							CheckProductScaling();
						}
						CheckProductTap();
					}
				}
				else
				{
					if ( AppController.Instance.useProductRotation )
					{
						CheckProductRotateInput();
					}
					if ( AppController.Instance.useProductMovement )
					{
						CheckProductSelection();
					}
					if ( AppController.Instance.useProductScaling )
					{
						CheckProductScaling();
					}
					CheckProductTap();
				}
				
			}
			else //also check for prod move and deselection
			{
				// Once selected, only dragging and release are processed. The selection also ends
				// through the branch below when all touches stop, a touch hits the UI, or tracking
				// is lost.
				if ( AppController.Instance.useProductMovement ) 
				{
					CheckProductMovement();
					CheckProductDeselection();
				}
			}
		}
		else if (productSelected) //reset this for when this product gets unselected
		{
			DeselectProduct();

			singleTouchStartedOnProduct = false;
		}
	}
	
	void LateUpdate () 
	{
		// Runs only while selected, keeping the helper line in step with the product after this
		// frame's movement.
		if (productSelected)
			ViewController.Instance.UpdateLinePos(); //moved to update from onGUI because of unity GUI error "repaint event" warnings
	}
	
	/// <summary>
	/// Counts the camera as inside when its world position lies within the axis-aligned bounds of
	/// any instanced renderer.
	/// </summary>
	private bool InsideProduct()
	{
		foreach (MeshRenderer mr in AssetController.Instance.GetCurrentVisualProduct().instancedRenderers)
		{
			if (mr.bounds.Contains(GameObject.Find("ARCamera").transform.position))
				return true;
		}
		return false;
	}

	void SelectProduct()
	{
		productSelected = true;
		// The hover coroutine is started by name so that StopCoroutine with the same string can
		// end it in DeselectProduct.
		if (!AssetController.Instance.GetCurrentVisualProduct().useVerticalMovement)
		{
			StartCoroutine ("JumpProductToHover");
		}
		if ( AppController.Instance.usePositionalHelperBox ) 
			ViewController.Instance.CreatePositionalHelperBox();
	}
	void DeselectProduct()
	{
		productSelected = false;
		if (!AssetController.Instance.GetCurrentVisualProduct().useVerticalMovement) 
		{
			StopCoroutine ("JumpProductToHover");
			// Ends the hover by putting the product back at altitude 0.
			AssetController.Instance.SetProductAltitude(0,true);
		}
		AppController.Instance.LogAnalyticsEvent ( "ProductMovedInARView" ) ;
		if ( AppController.Instance.usePositionalHelperBox ) 
			ViewController.Instance.DestroyPositionalHelperBox();
	}
	
	/// <summary>
	/// Walking distance is the vertical screen offset from where the touch began. Starting at y=400
	/// and now at y=550 gives 150, and dragging down gives a negative value. When the touch ends, 0
	/// is sent.
	/// </summary>
	void CheckVirtualWalking()
	{
		// detect virtual movement via touch
		if (Input.touchCount == 1)
		{
			if (Input.touches[0].phase == TouchPhase.Began)
				virtualWalkingStartPos = Input.touches[0].position;
			else if (Input.touches[0].phase == TouchPhase.Ended)
				AssetController.Instance.ApplyVirtualWalking(0);
			else
			{
				float virtualWalkingDistance = Input.touches[0].position.y-virtualWalkingStartPos.y;
				AssetController.Instance.ApplyVirtualWalking(virtualWalkingDistance);
			}
		}
	}
	
	/// <summary>
	/// Casts from the NGUI camera against the UI layer alone, building the mask by shifting 1 by
	/// the layer index. With no UI camera, nothing counts as UI.
	/// </summary>
	bool IsTouchingGUI (Touch touch)
	{
		if (UICamera.mainCamera != null)
		{
			// NOTE: If UI does not work on device make sure that the correct layer mask is being used in UICamera on the UICamera prefab
			Ray guiRay = UICamera.mainCamera.ScreenPointToRay(touch.position);

			RaycastHit hit;
			if (Physics.Raycast (guiRay.origin, guiRay.direction, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer( "UI" )))
			{
				return true;
			}
		}
		return false;
	}
	
	bool IsTouchingGUI ()
	{
		foreach (Touch t in Input.touches)
		{
			if (IsTouchingGUI (t))
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Altitude goes to 5, then swings between 3 and 7 by sin((start - now) * 4), a period of about
	/// 1.57 s. The loop never exits on its own and relies on StopCoroutine.
	/// </summary>
	IEnumerator JumpProductToHover() 
	{
		float startTime = Time.time;
		AssetController.Instance.SetProductAltitude(initialHeight, true);
		while (true)
		{
			yield return new WaitForEndOfFrame();
			AssetController.Instance.SetProductAltitude(initialHeight + hoverAmount*Mathf.Sin((startTime-Time.time)*4), true);
		}
	}
	
	void CheckProductTap ()
	{
		// A tap needs both its Began and Ended phases on the model. The start values are only
		// refreshed when a touch begins on the model.
		if( IsTouchingProductModel (Input.touches [0]) )
		{
			if (Input.touches [0].phase == TouchPhase.Began)
			{
				productTapStartLocation = Input.touches[0].position;
				productTapStartTime = Time.time;
			}
			else if (Input.touches [0].phase == TouchPhase.Ended && Vector2.Distance(productTapStartLocation, Input.touches [0].position) < 20 && Time.time - productTapStartTime < 0.65f) 
			{
				AssetController.Instance.ToggleMovie();
				
				if (AppController.Instance.useDimensionsOverlay)
				{
					AssetController.Instance.ToggleDimensionsOverlay();
				}
			}
		}
	}
	
	void CheckProductScaling()
	{
		if (Input.touchCount == 2) { //update values, and take starting values upon a new touch
			// When a second finger lands, the scale from the last pinch is folded into
			// currentBaseScale and reset to 1, so pinches compound. Example: after a pinch to 1.5,
			// the base becomes 1.5 times larger. Fingers that then start 200 px apart and spread
			// to 300 px set currentAssetScale to 300/200 = 1.5.
			if (Input.touches [1].phase == TouchPhase.Began || Input.touches [0].phase == TouchPhase.Began) {
				scalingStartMagnitude = Vector2.Distance (Input.touches [0].position, Input.touches [1].position);
				AssetController.Instance.currentBaseScale *= AssetController.Instance.currentAssetScale;
				AssetController.Instance.currentAssetScale = 1; //no need to keep it, we are applying it to the product and taking the threshold sizes into consideration
			} else {
				scalingAmount = Vector2.Distance (Input.touches [0].position, Input.touches [1].position) / scalingStartMagnitude;
				AssetController.Instance.currentAssetScale = scalingAmount;
			}
		}
	}
	

	void CheckProductMovement ()
	{
		if (Input.touchCount == 1)
		{
			foreach (Touch t in Input.touches)
			{
				// Stationary is kept alongside Moved so a held finger keeps the product under it.
				if (t.phase == TouchPhase.Moved || t.phase == TouchPhase.Stationary) //IMPORTANT: do not change to idle in case its already supposed to be moving!
				{
					// Subtracting the offset stored at selection keeps the point first grabbed
					// under the finger instead of snapping the product's origin to the touch.
					Vector3 newPos = GetTouchWorldPosition (t);
					if (newPos == Vector3.zero) //the ray hit nothing: the product stays where it is
						continue;
					
					if ( AssetController.Instance.GetCurrentVisualProduct().useVerticalMovement )
					{
						AssetController.Instance.SetProductAltitude( newPos.y-movementStartOffsetWorldPosition.y, false );
					}
					else
					{
						AssetController.Instance.SetProductLocation( newPos-movementStartOffsetWorldPosition );
					}
				}
			}
		}
	}
	
	Vector3 GetTouchWorldPosition(Touch touch, bool ignoreHeight=false)
	{
		// Returns Vector3.zero when there is no camera or the ray hits nothing.
		// CheckProductMovement skips that value; CheckProductSelection uses it as given.
		if (arCamera != null)
		{
			Ray touchRay = arCamera.GetComponent<Camera>().ScreenPointToRay(touch.position);
			RaycastHit hit;
			int layersToCheck = 1 << LayerMask.NameToLayer( "GroundPlane" ); //the groundplane's bit alone
			if (Physics.Raycast (touchRay, out hit, Mathf.Infinity, layersToCheck))
			{
				if (ignoreHeight)
					return new Vector3(hit.point.x,0,hit.point.z);
				else
					return hit.point;
			}
		}
		return Vector3.zero;
	}
	
	void CheckProductDeselection ()
	{
		if (Input.touchCount == 1)
		{
			foreach (Touch t in Input.touches)
			{
				if ( t.phase == TouchPhase.Ended)
				{
					if (productSelected)
					{
						DeselectProduct();
						// The reset button is shown only when the product has moved away from the
						// origin.
						if (AssetController.Instance.desiredPosition != Vector3.zero)
							ViewController.Instance.actionsCtrl.SetButtonVisibility(ViewController.SDGUIAction.ResetProductTransform, true);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Lift-to-select gesture. A touch that begins on the model zeroes the counters. Each later
	/// frame adds its corrected delta to the totals. When both this frame and the whole drag are
	/// mainly vertical, the product rises by |dy| and liftedAmount adds the signed dy. Example:
	/// frames with dy 8, 7 and 6 and dx 1 reach 21, which is at least 20, so the product is
	/// selected.
	/// </summary>
	void CheckProductSelection ()
	{
		if (Input.touchCount == 1)
		{
			foreach (Touch t in Input.touches)
			{
				if (t.phase == TouchPhase.Began)
				{
					if (IsTouchingProductModel(t))
					{
						selectionTouchBeganLocation = t.position;
						
						liftedAmount = 0;
						totalX = 0;
						totalY = 0;
					}
					else
					{
						selectionTouchBeganLocation = Vector2.zero;
					}
				}
				

				// Vector2.zero marks a touch that did not begin on the model. The return leaves
				// the whole method.
				if (selectionTouchBeganLocation == Vector2.zero) 
					return;
					
				Vector3 touchDelta = FixTouchDeltaOrientation (t.deltaPosition);
				totalY += touchDelta.y;
				totalX += touchDelta.x;
				
				if (Mathf.Abs(touchDelta.y) > Mathf.Abs(touchDelta.x) && Mathf.Abs(totalY) > Mathf.Abs(totalX))
				{
					// The product always rises by |dy|, even while dragging down, while
					// liftedAmount follows the sign of dy.
					AssetController.Instance.AddToProductLocation(new Vector3(0,Mathf.Abs(touchDelta.y),0));
					liftedAmount += touchDelta.y;
				}
				
				if (liftedAmount >= requiredLiftToSelection  || liftedAmount <= -requiredLiftToSelection )
				{
					SelectProduct();
					Vector3 tempWorldPos = GetTouchWorldPosition(t);
					
					GameObject prodModel = AssetController.Instance.visualProduct;
					// Records how far the touch's world point sits from the product's first child,
					// for CheckProductMovement to subtract.
					if (prodModel.transform.Children()[0] != null)
						movementStartOffsetWorldPosition = tempWorldPos - prodModel.transform.Children()[0].position;
				}
			}
		}
	}
	
	bool IsTouchingProductModel (Touch touch)
	{
		Ray touchRay = arCamera.GetComponent<Camera>().ScreenPointToRay(touch.position);
		
		// Moving the origin 1000 units back along the ray lets the cast hit colliders that start
		// at or behind the camera.
		touchRay.origin -= touchRay.direction * 1000; //to check if we are inside the infinitely large plane
		RaycastHit hit;
		int layersToCheck = 1 << LayerMask.NameToLayer( "Default" );
		if (Physics.Raycast (touchRay, out hit, Mathf.Infinity, layersToCheck ))
		{
			return true;
		}
		return false;
	}

	void CheckProductRotateInput()
	{
		//NOTE: this jsut handles touch rotation, if you want spin, check AssetController.StartSpinProduct()
		
		if (Input.touchCount == 1)
		{
			// Each pixel of horizontal drag turns the product by 0.3 around y, with the sign
			// reversed. A 50 px drag to the right adds -15.
			float rotationModifier = .3f;
			
			float delta = FixTouchDeltaOrientation(Input.touches[0].deltaPosition).x;
			if (Input.touches[0].phase == TouchPhase.Began)
			{
				if ( IsTouchingProductModel(Input.touches[0]) )
				{
					AssetController.Instance.StopSpinProduct();
					singleTouchStartedOnProduct = true;
					// previousRotation is only refreshed when a touch begins on the model.
					previousRotation = AssetController.Instance.currentAssetRotation;
				}
				else
					singleTouchStartedOnProduct = false;
			}
			else if ( ( Input.touches[0].phase == TouchPhase.Moved || Input.touches[0].phase == TouchPhase.Stationary ) && singleTouchStartedOnProduct )
			{
				AssetController.Instance.currentAssetRotation += new Vector3 ( 0 , -delta*rotationModifier , 0);
			}
			else if ( Input.touches[0].phase == TouchPhase.Ended && Vector3.SqrMagnitude (AssetController.Instance.currentAssetRotation - previousRotation) > 1 )
			{
				AppController.Instance.LogAnalyticsEvent ( "ProductRotatedInARView" ) ;
			}
		}
	}
}
