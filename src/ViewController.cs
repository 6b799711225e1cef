/*
 * Coordinates the app's UI across scenes as one persistent instance: Awake keeps the first copy
 * alive through scene loads, and Start or OnLevelWasLoaded re-run Init to find UIRoot, build the
 * scene's panels and log per-scene analytics. Button presses arrive as SDGUIAction values in
 * ActivateAction, which loads scenes, opens a UniWebView page, drives the AppController and
 * AssetController singletons or forwards to the content, actions and status panel controllers. The
 * web page answers through messages and JavaScript results, which HandleCallBackAction turns into
 * product changes, scene loads or saved files. Other members draw a Vectrosity outline around the
 * product, report download progress and swap the screenshot and sharing controls in and out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Vectrosity;

public class ViewController : MonoBehaviour {

    public enum SceneType {Start, Discover, AR};

    /// <summary>
    /// ActivateAction picks its branch by comparing against these values, and the actions panel
    /// takes them in SetButtonVisibility to name which button to show or hide.
    /// </summary>
    public enum SDGUIAction
    {
        GoToDiscoverScene,
        GoToARScene,
        GoToStartScene,
        ToggleNavigationMenu,
        ToggleHelp,
        ToggleAbout,
        ToggleBrowse,
        ChangeMaterial,
        TakePhoto,
        ClosePhoto,
        CloseARHelp,
        OpenARHelpWeb,
        CloseTutorialStart,
        CloseTutorialEnd,
        ToggleKeyboard,
        ResetProductTransform,
        OpenShareComposer,
        Share,
        CancelShare,
        ToggleFacebook,
        ToggleTwitter,
        Email,
        CreateDynamicMarker,
        CloseDynamicMarkerHelp,
        OpenDynamicMarkerHelp,
        ToggleProductSheet,
        ToggleLights,
        NextProduct,
        PreviousProduct,
        AddToCart,
        Scan,
        ToggleInfo,
        CancelTrialID,
        ApplyTrialID
    };

    //Script is singleton, take into instance variable
    private static ViewController _instance;


    //Script is singleton, take into instance variable
    public static ViewController Instance
    {
        get
        {
            return _instance;
        }
    }

    //Inspector elements
    public static float referenceWidth = 768; //used by self to scale eg. buttons, based on iPad
	public static float referenceHeight = 1024;

    /// <summary>
    /// These are static, so every instance shares them and they keep their values across scene
    /// loads; Unity does not serialize static fields, so the Inspector cannot edit them.
    /// </summary>
    public static string tutorialText1 = "Put the marker on the floor and move the device so that the marker is centered on the screen.";
    public static string tutorialText2 = "Walk around the product to see it from different angles.";
    public static string tutorialText3 = "Drag the product left or right to rotate it around.";
    public static string tutorialText4 = "Drag the product up or down to move it around the room.";
    public static string tutorialStartLabel = "Great!";
    public static string tutorialStartSubLabel = "Let's go through some of the things you can do in the app.";
    public static string tutorialEndLabel = "Well done!";
    public static string tutorialEndSubLabel = "Go check out other products as well through the browse button.";

	[HideInInspector]
	public SceneType currentSceneType;
	//user interface control elements stored here to be able to find them fast
	public GameObject contentPanel;
	public GameObject statusPanel;
	public GameObject actionsPanel;
	[HideInInspector]
	public GameObject uiRoot;
	[HideInInspector]
	public SDGUIStatusPanelController statusCtrl;
	[HideInInspector]
	public SDGUIContentPanelController contentCtrl;
	[HideInInspector]
	public SDGUIActionsPanelController actionsCtrl;
    [HideInInspector]
    public DeviceOrientation currentOrientation;

    [HideInInspector]
    public List<GameObject> panelInstances = new List<GameObject>();
    [HideInInspector]
    public GameObject arCamera;

    /// <summary>
    /// Set by ToggleKeyboard; CancelShare deactivates and clears it, and ApplyTrialID acts only
    /// while it is set.
    /// </summary>
    public TouchScreenKeyboard keyboard;
    public List<string> tips;
    /// <summary>
    /// True while the info overlay is shown. ActivateAction flips it on ToggleInfo and closes the
    /// overlay before running any other action; HideProductRelatedButtons also closes it.
    /// </summary>
    public bool infoVisible;
    public bool buyNowIsProductURL;

    public string startLoadingProductsText;
    public string startLoadingUIText;
    public string startLaunchingAppText;
    public string transitionLoadingText;

    public string findMarkerText = "SCAN A MARKER PAGE";
    public string createMarkerText = "CREATE YOUR OWN MARKER";


    /// <summary>
    /// The first ViewController to wake becomes the shared instance. Any later one removes only
    /// this component, not its GameObject, and returns before touching state. The web view state
    /// starts Closed so the first OpenWebView call can go ahead. DontDestroyOnLoad keeps the
    /// instance across scene loads, which is why Init has to run again for each new level.
    /// </summary>
    void Awake()
    {
        //Script is singleton, take into instance variable
        if (Instance != null)
        {
            //just in case, somebody took an old prefab form of ViewController to more than one scene and objects reinstantiation, Destroy the scrupt and use the original one
            Debug.LogWarning("Warning, scene contains more than one ViewController!");
            Destroy(this);
            return;
        }
        else
        {
            _instance = this;
        }
			
        currentWebViewState = WebViewState.Closed;
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Stops the running timed analytics event whenever Unity reports a pause change, so the screen
    /// timers begun in Init do not keep counting.
    /// </summary>
    void OnApplicationPause()
    {
        AppController.Instance.StopTimedAnalytics();
    }

    // Use this for initialization
    void Start () {
        Init();
    }

    /// <summary>
    /// Re-runs Init after each scene load, because the persistent instance outlives the UIRoot and
    /// panels of the previous scene.
    /// </summary>
    void OnLevelWasLoaded()
    {
        Init();
    }

    /// <summary>
    /// Diagonal in pixels divided by dpi gives inches, converted to centimetres. Example: 768×1024
    /// at 132 dpi gives a 1280-pixel diagonal, 9.70 inches, about 24.6 cm. Returns 0 when the
    /// platform reports no dpi.
    /// </summary>
    public static float GetScreenPhysicalSizeCm()
    {
        if(Screen.dpi > 0.0f)
        {
            float calculatedSizeInInches = 0.0f;
            calculatedSizeInInches = Mathf.Sqrt(Mathf.Pow(Screen.width, 2) + Mathf.Pow(Screen.height, 2)) / Screen.dpi;
            return calculatedSizeInInches * 2.54f; //calculate from inches to centimeters
        }
        else
        {
            return 0.0f;
        }
    }

    //Scali et view, two things must be done in here; 1.Get hold of ui components from the UIRoot and 2. Instantiate the panels
    void Init()
    {
        //UI elements are expected to be always under UIRoot make sure it exists
        uiRoot = GameObject.Find("UIRoot");
        // Everything below needs UIRoot. Without it Init leaves the panel references and scene
        // analytics untouched.
        if (uiRoot == null)
        {
            Debug.Log("UI Root not set, can't initialize the view");
            return;
        }

        // The splash is sized only when UIRoot has a StartSplash child.
        if (uiRoot.FindChild("StartSplash") != null)
        {
            InitLoadingScreen();
        }

        // Ends the previous screen's timed event before a new one is started further down for the
        // loaded scene.
        AppController.Instance.StopTimedAnalytics();

        // Every scene except the initial one gets its panels from InitView. The initial scene only
        // looks up the download labels and hides the downloader until SetLoadingTitle or
        // SetAllProductsDownloadProgress activates it.
        if (Application.loadedLevelName != AppController.initialSceneName)
        {
            InitView();
        }
		else
		{
			if(GameObject.Find("DownloadEstimated") != null)
			{
                downloaderEstimated = GameObject.Find("DownloadEstimated").GetComponent<UILabel>();
			}
            if (GameObject.Find("DownloadProgress") != null)
            {
                downloaderProgress = GameObject.Find("DownloadProgress").GetComponent<UILabel>();
            }
			downloader = GameObject.Find("Downloader");
            if (downloader != null)
            {
                downloader.SetActive(false);
            }
		}
		
		// Portrait is set on every load. With the screen locked this way, device rotation reaches
		// the UI only through Update and ChangeScreenOrientation.
		Screen.orientation = ScreenOrientation.Portrait;
        
        if(Application.loadedLevelName == AppController.startSceneName)
        {
            AppController.Instance.LogAnalyticsScreen("Start Screen");
            AppController.Instance.LogAnalyticsTimedEvent("Start Screen", true);
        }
        else if(Application.loadedLevelName == AppController.arSceneName)
        {
            // In the AR scene, the colour-correction components on ARCamera are collected into
            // ccEffects for EnablePostProcessEffects and DisablePostProcessEffects, and they start
            // disabled.
            GameObject arCamera = GameObject.Find("ARCamera");
            if(arCamera != null)
			{
				ccEffects = arCamera.transform.GetComponents<CC_Base>();
			}
	
			// The camera button is shown only in the dynamic-marker flow, when not scanning.
			// contentCtrl was already set by InitView above.
			if(!AppController.Instance.scanMode && AppController.Instance.useDynamicMarker == true)
			{
                contentCtrl.ToggleCameraButton(true);
			}

            DisablePostProcessEffects();

            AppController.Instance.LogAnalyticsEvent("UserOpenedARView");
            AppController.Instance.LogAnalyticsScreen("AR View");
            AppController.Instance.LogAnalyticsTimedEvent("AR View", true);
        } 
        else if(Application.loadedLevelName == AppController.discoverSceneName)
        {
            AppController.Instance.LogAnalyticsEvent("UserOpenedMenu");
            AppController.Instance.LogAnalyticsScreen("Menu View");
            AppController.Instance.LogAnalyticsTimedEvent("Menu View", true);
            // This call does not force the title, so the transition text appears only when
            // useDownloadingLabels is on.
            SetLoadingTitle(Instance.transitionLoadingText, false);
        }     
        else if(Application.loadedLevelName == AppController.viewerSceneName)
            StartCoroutine(CreateWebPlayerCamera());
    }

    void Update()
    {
        // FaceUp and FaceDown are ignored, so laying the device flat keeps the last upright
        // orientation. Any other change is forwarded once; after that currentOrientation matches
        // and the check stays false.
        if (Input.deviceOrientation != currentOrientation && Input.deviceOrientation != DeviceOrientation.FaceDown && Input.deviceOrientation != DeviceOrientation.FaceUp)
        {
           ChangeScreenOrientation();
        }
    }

    /// <summary>
    /// Empty objects placed at the product's raised corners and parented under the product, so
    /// their world positions follow it. UpdateLinePos reads them on each call.
    /// </summary>
    private GameObject[] lineCornerDummyObjects = new GameObject[4];
    /// <summary>
    /// Numerator of the on-screen line width in UpdateLinePos. It is divided by camera distance and
    /// scaled by screen size and product scale.
    /// </summary>
    public float lineWidth = 4000f;
    private VectorLine positionalHelperBox;

    public void CreatePositionalHelperBox()
    {
        // Builds a closed rectangle outline. Each of up to four corners is lifted 0.1 on Y and
        // marked with a dummy under a new lineCornerParent attached to the visual product. The
        // line then runs through corners 0, 1, 2, 3 and back to 0. At least four corner vectors
        // are needed for these indices. Welded joins with a large weld distance make the corners
        // meet.
        Vector3[] productCornerVectors = AssetController.Instance.GetCurrentProductCornerVectors();
        GameObject parentDummy = new GameObject("lineCornerParent");
        parentDummy.transform.parent = AssetController.Instance.visualProduct.transform;

        for (int i = 0; i < productCornerVectors.Length && i < 4; i++)
        {
            productCornerVectors[i] = productCornerVectors[i] + new Vector3(0, 0.1f, 0);
            lineCornerDummyObjects[i] = new GameObject("LineCornerDummy_" + i);
            lineCornerDummyObjects[i].transform.position = productCornerVectors[i];
            lineCornerDummyObjects[i].transform.parent = parentDummy.transform;
        }

        positionalHelperBox = VectorLine.SetLine3D(AppController.Instance.positionalHelperBoxColor, 
                                                                                   productCornerVectors[0],
                                                                                   productCornerVectors[1],
                                                                                   productCornerVectors[2],
                                                                                   productCornerVectors[3],
                                                                                   productCornerVectors[0]);
        positionalHelperBox.joins = Joins.Weld;
        positionalHelperBox.maxWeldDistance = 1000.0f;
    }

    public void UpdateLinePos()
    {
        // Does nothing until CreatePositionalHelperBox has built the line. Each point copies its
        // dummy's world position, and the last point reuses corner 0 to keep the loop closed.
        if (positionalHelperBox != null)
        {
            for (int i = 0; i < positionalHelperBox.points3.Length; i++)
            {
                if (i == (positionalHelperBox.points3.Length - 1))
                {
                    positionalHelperBox.points3[i] = lineCornerDummyObjects[0].transform.position;
                }
                else
                {
                    positionalHelperBox.points3[i] = lineCornerDummyObjects[i].transform.position;
                }

            }

            // Width is lineWidth divided by the camera's distance to corner 0, times the average
            // screen side over 888, times asset scale × base scale. The screen sum is halved in
            // integer arithmetic before the float division. Example: 4000 at distance 100 on
            // 768×1024 with both scales 1 gives 40 × 896/888 ≈ 40.4.
            positionalHelperBox.lineWidth = (lineWidth / (lineCornerDummyObjects[0].transform.position - Camera.main.transform.position).magnitude) * ((Screen.width + Screen.height) / 2 / 888.0f) * (AssetController.Instance.currentAssetScale * AssetController.Instance.currentBaseScale);
        }

    }

    public void DestroyPositionalHelperBox()
    {
        // The field is passed by ref so the library can clear it, and UpdateLinePos skips its work
        // whenever it is null.
        VectorLine.Destroy(ref positionalHelperBox);
    }

    #region WebView
        

    /// <summary>
    /// OpenWebView moves Closed to Opening, the page's "webviewopened" message moves Opening to
    /// Open, and OnClosingWebView returns to Closed.
    /// </summary>
    public enum WebViewState
    {
        Closed, Opening, Open, Closing
    };

    /// <summary>
    /// Added on demand to this GameObject and destroyed on close, so at most one is created through
    /// OpenWebView at a time.
    /// </summary>
    private UniWebView webView;
    public WebViewState currentWebViewState;

    public void OpenWebView(string url)
    {
        Debug.Log("OpenWebView: " + url);
        // Full-screen form: zero insets on every edge.
        OpenWebView(url, new UniWebViewEdgeInsets(0, 0, 0, 0));
    }

    public void OpenWebView(string url, UniWebViewEdgeInsets insets)
    {       
        // Opens only from Closed; calls in any other state are silently ignored. If a UniWebView
        // already sits on this object, it logs and returns with the state still Closed. Handlers
        // are attached once per created component and detached in OnClosingWebView. The state
        // becomes Opening before Show, and only the page's "webviewopened" message marks it Open.
        if (currentWebViewState == WebViewState.Closed)
        { 
            webView = GetComponent<UniWebView>();
               
            if (webView == null)
            {
                webView = gameObject.AddComponent<UniWebView>();
                webView.OnReceivedMessage += OnReceivedMessage;
                webView.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished;
            }
            else
            {
                Debug.Log("ViewController:OpenWebView() - Can't open webview!");
                return;
            }

            webView.insets = insets;
            webView.url = url;
            webView.Load();
            currentWebViewState = WebViewState.Opening;
            webView.Show();
        }
    }

    public void CloseWebView()
    {
        // Only an Open view is closed. While Opening, this call does nothing, but the page's own
        // "close" message still closes it.
        if (currentWebViewState == WebViewState.Open)
        {
            OnClosingWebView();
        }
    }

    void OnClosingWebView()
    {
        Debug.Log("############ ViewController: OnClosingWebView() ############ ");

        // Hides the view, unhooks both handlers and destroys the component. The state is reset to
        // Closed even when no view existed, so OpenWebView can create a fresh one.
        if (webView != null)
        {
            webView.Hide();
            webView.OnReceivedMessage -= OnReceivedMessage;
            webView.OnEvalJavaScriptFinished -= OnEvalJavaScriptFinished;
            Destroy(webView);
        }
        currentWebViewState = WebViewState.Closed;
    }

    void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
    {
        Debug.Log("############ ViewController: OnReceivedMessage() ############");
        Debug.Log(message.path.ToString());

        // Dispatches on the message path. "fetch_queue_message" asks the page's JS bridge for its
        // queued calls, and the result arrives asynchronously in OnEvalJavaScriptFinished. Other
        // paths are only logged.
        if (message.path.Equals("close"))
        {
            OnClosingWebView();
        }
        else if (message.path.Equals("webviewopened"))
        {
            currentWebViewState = WebViewState.Open;
        }
        else if (message.path.Equals("fetch_queue_message"))
        {
            webView.EvaluatingJavaScript("window.WebViewJsBridge._fetchQueue()");
        }
    }

    void OnEvalJavaScriptFinished(UniWebView webView, string result)
    {
        Debug.Log("############ ViewController: OnEvalJavaScriptFinished() ############");
        Debug.Log(result);

        // Accepts one JSON object or an array of objects. For example, an array of two action
        // objects runs HandleCallBackAction twice, in order, skipping entries that are not
        // objects. A result that parses to neither is ignored.
        Dictionary<string, object> tempJSdata = MiniJSON.Json.Deserialize(result) as Dictionary<string, object>;

        if (tempJSdata != null)
        {
            HandleCallBackAction(tempJSdata);
        }
        else
        {
            IList tempJSarray = MiniJSON.Json.Deserialize(result) as IList;
            if (tempJSarray == null) return;

            foreach (var item in tempJSarray)
            {
                var tempItem = item as Dictionary<string, object>;
                if (tempItem != null) HandleCallBackAction(tempItem);
            }
        }
    }

    void HandleCallBackAction(Dictionary<string, object> callbackDict)
    {
        Debug.Log("HandleCallbackAction()");

        // Routes on the "action" string. A dictionary without "action", or with an unknown action,
        // does nothing. Product actions expect "product" to be an object carrying an "id".
        if (callbackDict.ContainsKey("action"))
        {
            Debug.Log("Action: " + callbackDict["action"].ToString());

            if (callbackDict["action"].ToString() == "visualizeProduct")
            {
                // visualizeProduct leaves scan mode, switches product, records the parent menu for
                // later browse URLs and logs the product name. It then closes the web view, if it
                // reached Open, before asking for the AR scene.
                AppController.Instance.scanMode = false;

                if (callbackDict.ContainsKey("product"))
                {
                    Dictionary<string, object> tempProduct = callbackDict["product"] as Dictionary<string, object>;

                    if (tempProduct.ContainsKey("id"))
                    {
                        AssetController.Instance.ChangeProductByID(tempProduct["id"].ToString(), false);
                    }
                    else
                    {
                        Debug.Log("ViewController: OnEvalJavaScriptFinished() - No product ID found in visualizeProduct callback dictionary!");
                    }
                }
                else
                {
                    Debug.Log("ViewController: OnEvalJavaScriptFinished() - No product found in visualizeProduct callback dictionary!");
                }

                if (callbackDict.ContainsKey("parentMenu"))
                {
                    NetworkController.parentMenu = callbackDict["parentMenu"].ToString();
                }
                else
                {
                    Debug.Log("ViewController: OnEvalJavaScriptFinished() - No parentMenu found in visualizeProduct callback dictionary!");
                }

                Dictionary<string, string> tempDictionary = new Dictionary<string, string>();
                // Max(..., 0) reads the first product when currentProductIndex is negative, so -1
                // reads productList[0].
                tempDictionary.Add("ProductName", AssetController.Instance.productList[Mathf.Max(AssetController.Instance.currentProductIndex, 0)]["name"].ToString());
                AppController.Instance.LogAnalyticsEvent("VisualizeProductFromCatalog", tempDictionary);

                CloseWebView();
                ActivateAction(SDGUIAction.GoToARScene);
            }
            else if (callbackDict["action"].ToString() == "changeProduct")
            {
                // changeProduct makes the same product switch as visualizeProduct, but without
                // leaving scan mode, logging or changing scene.
                if (callbackDict.ContainsKey("product"))
                {
                    Dictionary<string, object> tempProduct = callbackDict["product"] as Dictionary<string, object>;

                    if (tempProduct.ContainsKey("id"))
                    {
                        AssetController.Instance.ChangeProductByID(tempProduct["id"].ToString(), false);
                    }
                    else
                    {
                        Debug.Log("ViewController: OnEvalJavaScriptFinished() - No product ID found in changeProduct callback dictionary!");
                    }
                }
                else
                {
                    Debug.Log("ViewController: OnEvalJavaScriptFinished() - No product found in changeProduct callback dictionary!");
                }

                CloseWebView();
            }
            else if (callbackDict["action"].ToString() == "openExternalWeb")
            {
                Debug.Log("openExternalWeb");

                if (callbackDict.ContainsKey("url"))
                {
					// openExternalWeb shows the URL in the EtceteraAndroid web view, whereas
					// openNativeWeb hands it to Application.OpenURL.
					EtceteraAndroid.showWebView(callbackDict["url"].ToString());
                }
                else
                {
                    Debug.Log("No URL in callback dictionary");
                }
            }
            else if (callbackDict["action"].ToString() == "openNativeWeb")
            {
                if (callbackDict.ContainsKey("url"))
                {
                    Application.OpenURL(callbackDict["url"].ToString());
                }
            }
            else if (callbackDict["action"].ToString() == "jalrovexBrowse")
            {
                // The two app-specific actions set cloud recognition and scan mode together before
                // loading the AR scene: false for browsing, true for scanning.
                AppController.Instance.useCloudReco = false;
                AppController.Instance.scanMode = false;
                ActivateAction(SDGUIAction.GoToARScene);
            }
            else if (callbackDict["action"].ToString() == "jalrovexScan")
            {
                AppController.Instance.useCloudReco = true;
                AppController.Instance.scanMode = true;
                ActivateAction(SDGUIAction.GoToARScene);
            }
            else if (callbackDict["action"].ToString() == "analytics")
            {
            }
            else if (callbackDict["action"].ToString() == "saveFile")
            {
                // Needs both "filename" and "content". Content is serialized back to JSON text and
                // written under persistentDataPath/layout/data.
                if(callbackDict.ContainsKey("filename") && callbackDict.ContainsKey("content"))
                {
                    string tempFileName = callbackDict["filename"].ToString();
                    string tempFileContents = MiniJSON.Json.Serialize(callbackDict["content"]);

                    string tempDataFolder = System.IO.Path.GetFullPath(Application.persistentDataPath + "/layout/data/");
                    // The folder is normalized and given a trailing separator, so the prefix test
                    // below cannot match a sibling folder such as layout/data2.
                    if (!tempDataFolder.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) && !tempDataFolder.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString()))
                    {
                        tempDataFolder += System.IO.Path.DirectorySeparatorChar;
                    }
                    string tempFilePath = System.IO.Path.GetFullPath(tempDataFolder + tempFileName);

                    // The combined path is normalized before this test, so a name like "../x.json"
                    // resolves to layout/x.json, fails StartsWith and nothing is written.
                    if (!tempFilePath.StartsWith(tempDataFolder, System.StringComparison.Ordinal))
                    {
                        Debug.Log("ViewController: saveFile - filename points outside the data folder: " + tempFileName);
                        return;
                    }

                    System.IO.File.WriteAllText(tempFilePath, tempFileContents);
                    // When content is an object, its lastPath and currentBrandID entries are
                    // copied into NetworkController and AppController. Content of any other JSON
                    // type is still written but updates nothing.
                    Dictionary<string, object> savedfiledict = callbackDict["content"] as Dictionary<string, object>;

                    if(savedfiledict != null)
                    {
                        if(savedfiledict.ContainsKey("lastPath"))
                        {
                            NetworkController.Instance.lastPath = savedfiledict["lastPath"].ToString();
                        }

                        if(savedfiledict.ContainsKey("currentBrandID"))
                        {
                            AppController.Instance.brandID = savedfiledict["currentBrandID"].ToString();
                        }
                    }
                }
            }
        }
    }

    #endregion
    #region Action handler
	//several methods for setting up UI logic
    /// <summary>
    /// Toggles the focus mode- which centers screen center marquee and changes appearance of browse marker; Focuses on Scan-mode markers
    /// </summary>
    /// <param name="isEnabled"></param>
	public void ToggleFocus(bool isEnabled)
	{
		if(contentCtrl != null)
		{
			contentCtrl.ToggleFocus(isEnabled);
		}
	}
    /// <summary>
    /// Toggles the tutorial end asset, shows small text about trying other products in the browse mode
    /// </summary>
    /// <param name="isEnabled"></param>
	public void ToggleTutorialEnd(bool isEnabled)
	{
		if(contentCtrl != null)
		{
			contentCtrl.ToggleTutorialEnd(isEnabled);
		}
	}
    /// <summary>
    /// Toggles the tutorial start asset, shows small text on start tutorial dialog
    /// </summary>
    /// <param name="isEnabled"></param>
	public void ToggleTutorialStart(bool isEnabled)
	{
		if(contentCtrl != null)
		{
			contentCtrl.ToggleTutorialStart(isEnabled);
		}
	}

	void ChangeScreenOrientation()
	{
		// GetComponentsInChildren without includeInactive reaches only active panels. Each panel
		// gets the old and new orientation, and the new one is stored so Update stops firing.
		SDGUIPanelController[] panels = uiRoot.GetComponentsInChildren<SDGUIPanelController>();

		foreach (SDGUIPanelController controller in panels)
		{
			controller.ScreenOrientationChange(currentOrientation, Input.deviceOrientation);
		}

		currentOrientation = Input.deviceOrientation;
	}

    public void InitView()
    {
        // Drops the previous scene's controller references first, since those panels left with the
        // old scene; InstantiatePanel fills them again by component type. The content panel is
        // built in every non-initial scene. The status and actions panels are built only in the AR
        // scene, where ARCamera is also found and activated.
        panelInstances.Clear();

        contentCtrl = null;
        actionsCtrl = null;
        statusCtrl = null;

        InstantiatePanel(contentPanel);
        if (Application.loadedLevelName == AppController.arSceneName)
        {
            InstantiatePanel(statusPanel);

            InstantiatePanel(actionsPanel);

            arCamera = GameObject.Find("ARCamera");

            if(!arCamera.activeSelf) arCamera.SetActive(true);

            Debug.Log("ViewController.InitView() Done.");
        }
    }



    IEnumerator CreateWebPlayerCamera()
    {
        Debug.Log("CreateWebPlayerCamera");
        // Waits for the end of two frames before creating the camera, and one more before adding
        // the orbit controller.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        GameObject cameraObject = new GameObject("WebPlayerCamera"); // your camera GameObject name
        Camera newCamera = cameraObject.AddComponent<Camera>();
        newCamera.backgroundColor = new Color(0.75f, 0.75f, 0.75f);
        // Clearing bit 8 of the mask means objects on layer 8 are not drawn by this camera. The
        // camera starts at (0, 80, -100), tilted 30° down, with orbit distance 100.
        newCamera.cullingMask &= ~(1 << 8); // Layer 8 corresponds to "user interface"
        cameraObject.transform.position = new Vector3(0.0f, 80.0f, -100.0f); //45 degree view from center
        cameraObject.transform.rotation = Quaternion.Euler(new Vector3(30, 0, 0));
        yield return new WaitForEndOfFrame();
        WebPlayerCameraController orbit = cameraObject.AddComponent<WebPlayerCameraController>();
        orbit.distance = 100.0f; 
    }

    //hack for starting splash
    void InitLoadingScreen()
    {
        // Stretches StartSplash on both axes, loads the splash from Resources and sizes it to the
        // full screen height while keeping its aspect ratio. For example, a 1536×2048 texture on a
        // 1024-pixel-tall screen gives scale 0.5, width 768 and height 1024.
        Debug.Log("InitLoadingScreen");
        uiRoot.FindChild("StartSplash").GetComponent<UIStretch>().style = UIStretch.Style.Both;
        UITexture tempTexture = uiRoot.FindChild("StartSplash").GetComponent<UITexture>();
        tempTexture.mainTexture = Resources.Load("Splash/ipadSplash2x") as Texture;

        float scale = ((float)Screen.height / (float)tempTexture.mainTexture.height);
        tempTexture.width = Mathf.RoundToInt(tempTexture.mainTexture.width * scale);
        tempTexture.height = Screen.height;

    }
    //Instantiates panel under the UIRoot so it can be positioned in the screen
	protected void InstantiatePanel(GameObject panel)
	{
		GameObject panelTemp;
		
		// The clone is parented to UIRoot with local scale, rotation and position reset. Its
		// controller is stored and initialized by type, checked in the order content, actions,
		// status, so a prefab carrying more than one is registered only as the first. A null
		// prefab only logs a warning.
		if(panel != null)
		{
			panelTemp = (GameObject)Instantiate(panel);
			panelTemp.transform.parent = uiRoot.transform;
			panelTemp.transform.localScale = Vector3.one;
			panelTemp.transform.localEulerAngles = Vector3.zero;
			panelTemp.transform.localPosition = Vector3.zero;
			panelInstances.Add(panelTemp);
			
			if(panelTemp.GetComponent<SDGUIContentPanelController>() != null)
			{
				contentCtrl = panelTemp.GetComponent<SDGUIContentPanelController>();
				contentCtrl.Init();
			}
			else if(panelTemp.GetComponent<SDGUIActionsPanelController>() != null)
			{
				actionsCtrl = panelTemp.GetComponent<SDGUIActionsPanelController>();
				actionsCtrl.Init();
			}
			else if(panelTemp.GetComponent<SDGUIStatusPanelController>() != null)
			{
				statusCtrl = panelTemp.GetComponent<SDGUIStatusPanelController>();
				statusCtrl.Init();
			}
		}
		else
		{
			Debug.LogWarning("Can't instantiate panel its null!");
		}
	}

    public void ShowProductRelatedButtons()
    {
        // Does nothing until the actions panel exists and a track target is current.
        if (actionsCtrl != null && AssetController.Instance.currentTrackTarget != null)
        {
            if (statusCtrl != null)
            {
                statusCtrl.ToggleInfoButton(true);
                if (AppController.Instance.useBrandLogo)
                {
                    statusCtrl.ShowBrandLogo();
                }
                statusCtrl.ShowCloseButton();
                statusCtrl.ShowProductName();
            }
            
            actionsCtrl.SetButtonVisibility(SDGUIAction.TakePhoto, true);
            if (AppController.IsOnlineAvailable())
            {
                //if product is trackable let's not show browse button if the product is only one in list
                if (!AppController.Instance.useCloudReco || (AssetController.Instance.currentMarkersProductIDs.Count != 1))
                {
                    actionsCtrl.SetButtonVisibility(SDGUIAction.ToggleBrowse, true);
                }
            }
            // Reset appears only after the product has moved from the origin.
            // ResetProductTransform zeroes desiredPosition and hides the button again.
            if (AssetController.Instance.desiredPosition != Vector3.zero)
            {
                actionsCtrl.SetButtonVisibility(SDGUIAction.ResetProductTransform, true);
            }

            

            if (AppController.Instance.useProductSheet)
            {
                actionsCtrl.SetButtonVisibility(SDGUIAction.ToggleProductSheet, true);
            }

            if (AppController.Instance.useProductArrows && AssetController.Instance.GetCurrentVisualProduct().isInitiallyLoaded == true)
            {
                // Arrows need a loaded product and something to switch to: more than one product
                // on the recognized marker, offline mode while offline, or more than one product
                // overall without cloud recognition. Example: online with cloud recognition and a
                // one-product marker, neither arrows nor browse appear.
                if ((AppController.Instance.useCloudReco && AssetController.Instance.currentMarkersProductIDs.Count > 1) ||
                    (!AppController.IsOnlineAvailable() && AppController.Instance.useOfflineMode) ||
                    (!AppController.Instance.useCloudReco && AssetController.Instance.productList.Count > 1) 
                    
                    ) //we know that for offline app there are multiple assets so make sure we don't do multiple change product sel
                {
                    contentCtrl.ToggleProductArrows(true);
                    Debug.Log("AssetController.Instance.currentMarkersProductIDs.Count: " + AssetController.Instance.currentMarkersProductIDs.Count);
                }
                
            }
            
            if (AppController.Instance.showBuyNow == true)
            {
                actionsCtrl.SetButtonVisibility(SDGUIAction.AddToCart, true);
            }

            if(AssetController.Instance.GetCurrentVisualProduct().hasLights == true)
            {
                actionsCtrl.SetButtonVisibility(SDGUIAction.ToggleLights, true);
            }

        }
    }

    public void HideProductRelatedButtons()
    {
        // Mirrors ShowProductRelatedButtons but hides every product button unconditionally. It
        // closes the info overlay through ToggleInfo first, so infoVisible returns to false. It
        // relies on InitView having built the status and content panels along with the actions
        // panel.
        if (actionsCtrl != null)
        {
            statusCtrl.ToggleInfoButton(false);
            statusCtrl.HideBrandLogo();
            statusCtrl.HideCloseButton();
            statusCtrl.HideProductName();

            if (infoVisible)
            {
                ActivateAction(ViewController.SDGUIAction.ToggleInfo);
            }

            actionsCtrl.SetButtonVisibility(SDGUIAction.TakePhoto, false);
            actionsCtrl.SetButtonVisibility(SDGUIAction.ToggleBrowse, false);
            actionsCtrl.SetButtonVisibility(SDGUIAction.ResetProductTransform, false);
            actionsCtrl.SetButtonVisibility(SDGUIAction.ToggleLights, false);
            actionsCtrl.SetButtonVisibility(SDGUIAction.ToggleProductSheet, false);
            actionsCtrl.SetButtonVisibility(SDGUIAction.AddToCart, false);
            contentCtrl.ToggleProductArrows(false);
        }
    }

    /// <summary>
    /// Found only when Init runs in the initial scene. One label holds the estimate; the other
    /// holds the progress or title text.
    /// </summary>
    GameObject downloader;
    UILabel downloaderEstimated;
    UILabel downloaderProgress;

    public void SetLoadingTitle(string newTitle, bool forceTitle = false)
    {
		// Runs only with downloading labels enabled or forceTitle set. It shows the downloader,
		// hides the estimate line and writes the title into the progress label.
		if(AppController.Instance.useDownloadingLabels || forceTitle){
			if(downloader != null)
			{
				downloader.SetActive(true);
                if (downloaderEstimated != null)
                {
                    downloaderEstimated.transform.gameObject.SetActive(false);
                }
				if(downloaderProgress != null)
				{
					downloaderProgress.text = newTitle;
				}
			}
		}
    }
	
	public void SetAllProductsDownloadProgress(int productIndex, int maxIndex)
	{
		if(downloader != null)
		{
			downloader.SetActive(true);
		}
		if(downloaderEstimated != null)
		{
            downloaderEstimated.transform.gameObject.SetActive(true);
            // productIndex is zero-based and each remaining product counts as 7 seconds. Example:
            // index 3 of 20 leaves 16 × 7 = 112 s, about 1.87 min, shown as "2 mins." and progress
            // "4/20". Index 15 of 20 leaves 28 s, which rounds to 0 and gives the under-30-seconds
            // text.
            float tempEstimatedTimeLeftSecs = (float)(maxIndex - (productIndex + 1)) * 7.0f;
            int tempEstimatedTimeLeftMins = Mathf.RoundToInt(tempEstimatedTimeLeftSecs / 60.0f);

            if (tempEstimatedTimeLeftMins == 0)
            {
                downloaderEstimated.text = "Estimated time left: under 30 secs.";
            }
            else
            {
                downloaderEstimated.text = "Estimated time left: " + tempEstimatedTimeLeftMins + " mins.";
            }
		}
		if(downloaderProgress != null){
			downloaderProgress.text = (productIndex + 1).ToString() + "/" + maxIndex;
		}
		if(downloader != null)
		{
			downloader.transform.Find("DownloaderLabel").GetComponent<UILabel>().text = "Downloading all products.";
		}
	}

    public void ActivateAction(SDGUIAction activatedAction, string actionParameter = "")
    {
        // Central dispatcher for UI buttons and web-view callbacks. Each branch may fill
        // tempActionName and tempDictionary, and an analytics event is logged at the end only when
        // a name was set.
        Debug.Log("ActivateAction: " + activatedAction.ToString());

        Dictionary<string, string> tempDictionary = new Dictionary<string, string>();
        string tempActionName = string.Empty;

        // An open info overlay is closed first by a recursive ToggleInfo call. That call flips
        // infoVisible to false, so it does not recurse again.
        if (infoVisible && activatedAction != ViewController.SDGUIAction.ToggleInfo)
        {
            ActivateAction(ViewController.SDGUIAction.ToggleInfo);
        }


        // Scene actions load only when the current level name differs from the target, so repeated
        // taps do not reload. GoToDiscoverScene also leaves scan mode.
        if (activatedAction == SDGUIAction.GoToARScene)
        {
            if (Application.loadedLevelName != "ARScene")
            {
                AppController.Instance.LoadScene(AppController.arSceneName);
            }
        }
        else if (activatedAction == SDGUIAction.GoToDiscoverScene)
        {
            if (Application.loadedLevelName != "DiscoverScene")
            {
                AppController.Instance.LoadScene(AppController.discoverSceneName);
                AppController.Instance.scanMode = false;
            }
        }
        else if (activatedAction == SDGUIAction.GoToStartScene)
        {
            if (Application.loadedLevelName != "StartScene")
            {
                AppController.Instance.LoadScene (AppController.startSceneName);
            }
        }
        else if (activatedAction == SDGUIAction.ToggleHelp)
        {
            // The app-specific AR help picks the scan page or the dynamic-marker page by scanMode.
            // Every other case opens the general help URL.
            if (Application.loadedLevelName == AppController.arSceneName && AppController.Instance.applicationName == "Jalrovex")
            {
                if (AppController.Instance.scanMode)
                {
                    OpenWebView(NetworkController.webViewURLPrefix + "/scan_ar_help");
                }
                else
                {
                    OpenWebView(NetworkController.webViewURLPrefix + "/dynamic_marker_ar_help");
                }
            }
            else
            {
                OpenWebView(NetworkController.webViewURLPrefix + NetworkController.webViewURLHelp);
            }

            tempActionName = "OpenHelpPage";
        }
        else if (activatedAction == SDGUIAction.ToggleAbout)
        {
            OpenWebView(NetworkController.webViewURLPrefix + NetworkController.webViewURLAbout);
            tempActionName = "OpenAboutPage";
        }
        else if (activatedAction == SDGUIAction.ChangeMaterial)
        {
        
            // An empty parameter is ignored. Otherwise it has the form "mesh#texture", e.g. "0#2"
            // for mesh 0, texture 2.
            if (actionParameter == string.Empty)
            {
                return;
            }
                
            //we swatch color, it's done as follows old call will look like this ChangeMaterial#0,swatch.name where mesh = [0] and matDef = [1]
			string tempColorInfo = actionParameter.Split('#')[0];
			string tempMaterialInfo = actionParameter.Split('#')[1];

            // When swatches are shown, a loaded matching swatch lets the change go ahead. An
            // unloaded match blocks it unless its texture index is "0". With no match, or with
            // swatches hidden, the change goes ahead.
            if(AssetController.Instance.GetCurrentVisualProduct().showSwatches == true)
            {
                foreach(AssetController.ColorSwatch cs in AssetController.Instance.GetCurrentVisualProduct().swatches)
                {
                    if(cs.meshIndex == int.Parse(tempColorInfo) && cs.textureIndex == int.Parse(tempMaterialInfo))
                    {
                        if(cs.isLoaded == true)
                        {
                            Debug.Log("Swatch IS loaded, change the material. mesh: " + tempColorInfo + " texture: " + tempMaterialInfo);
                            break;
                        }
                        else if(tempMaterialInfo != "0")
                        {
                            Debug.Log("Swatch is NOT loaded, do not change material. mesh: " + tempColorInfo + " texture: " + tempMaterialInfo);
                            return;
                        }
                    }
                }
            }
                
            // SetMaterial runs as a coroutine, so the swatch highlight below may update before the
            // material change has finished.
            StartCoroutine(AssetController.Instance.SetMaterial(int.Parse(tempColorInfo), int.Parse(tempMaterialInfo)));
			
			if(actionsCtrl != null)
			{
				actionsCtrl.SetColorSwatchSelected(int.Parse(tempColorInfo), int.Parse(tempMaterialInfo));
			}

        }
        else if (activatedAction == SDGUIAction.ToggleBrowse)
        {
            tempActionName = "BrowseProductsInAR";

            // With the app-specific name, browse opens the marker page when cloud scanning has a
            // current marker, or the brand page in the dynamic-marker flow. In any other state
            // nothing opens, though the event is still logged. Other apps pick the product-menu
            // page when no marker is set, the dynamic-marker browse page, or the marker's browse
            // page.
            if(AppController.Instance.applicationName == "Jalrovex")
            {
                if(AppController.Instance.scanMode == true && AppController.Instance.useCloudReco == true && AssetController.Instance.currentMarker != string.Empty)
                {
                    OpenWebView(NetworkController.webViewURLPrefix + "/marker/" + AssetController.Instance.currentMarker);
                }
                else if(AppController.Instance.scanMode == false && AppController.Instance.useDynamicMarker == true)
                {
                    OpenWebView(NetworkController.webViewURLPrefix + NetworkController.webViewURLBrowse + AppController.Instance.brandID);
                }
            }
            else
            {
                if (AppController.Instance.hasProductMenu && AssetController.Instance.currentMarker == string.Empty)
                {
                    //op there is no marker (the app is probably not hybrid) but has product menus in the product json file
                    OpenWebView(NetworkController.webViewURLPrefix + NetworkController.webViewURLBrowse + NetworkController.parentMenu + "/" + AssetController.Instance.GetCurrentProductID());
                }
                else if (AssetController.Instance.currentMarker == "dynamic-marker")
                {
                    OpenWebView(NetworkController.webViewURLPrefix + "/dynamic_marker_browse/" + NetworkController.parentMenu);
                }
                else
                {
                    OpenWebView(NetworkController.webViewURLPrefix + NetworkController.webViewURLBrowse + AssetController.Instance.currentMarker);
                }
            }

        }
        else if (activatedAction == SDGUIAction.TakePhoto)
        {
            Debug.Log("activatedAction == SDGUIAction.TakePhoto");
            //TakeScreenShot
            if (Application.loadedLevelName == AppController.arSceneName)
            {
                tempActionName = "TakePhoto";
                tempDictionary.Add("ProductName", AssetController.Instance.productList[AssetController.Instance.currentProductIndex]["name"].ToString());
                AppController.Instance.TakeScreenshot();
            }
        }
        else if (activatedAction == SDGUIAction.ClosePhoto)
        {
            if (Application.loadedLevelName == AppController.arSceneName)
            {
                tempActionName = "ClosePhoto";
                AppController.Instance.HideScreenshot();
            }
        }
        else if(activatedAction == SDGUIAction.OpenShareComposer)
        {
            if (SharingController.Instance != null)
            {
                tempActionName = "SharingStarted";
                SharingController.Instance.OpenShareComposer();
            }
        }
        else if (activatedAction == SDGUIAction.ToggleFacebook)
        {
            SharingController.Instance.ToggleFacebook();
        }
        else if (activatedAction == SDGUIAction.ToggleTwitter)
        {
            SharingController.Instance.ToggleTwitter();
        }
        else if(activatedAction == SDGUIAction.CloseTutorialEnd)
        {
            contentCtrl.ToggleTutorialEnd(false);
        }
        else if(activatedAction == SDGUIAction.CloseTutorialStart)
        {
            contentCtrl.ToggleTutorialStart(false);
            TutorialController.Instance.SetProgress(TutorialController.TutorialStage.MoveAround);
        }
        else if (activatedAction == SDGUIAction.CancelShare)
        {
            // Closing the composer also dismisses and forgets any keyboard from ToggleKeyboard, so
            // ApplyTrialID no longer sees one.
            tempActionName = "SharingCancelled";            
            SharingController.Instance.CloseShareComposer();

            if (keyboard != null)
            {
                keyboard.active = false;
                keyboard = null;
            }
        }
        else if (activatedAction == SDGUIAction.Share)
        {
            SharingController.Instance.Share();
        }
        else if (activatedAction == SDGUIAction.Email)
        {
            Debug.Log("Emailing..");
            SharingController.Instance.Email();
        }
        else if (activatedAction == SDGUIAction.ToggleKeyboard)
        {
            //if keyboard is not visible,
            if (!TouchScreenKeyboard.visible)
            {
                // hideInput hides the native text field above the keyboard, and the keyboard opens
                // with the composer's current text.
                TouchScreenKeyboard.hideInput = true;
                keyboard = TouchScreenKeyboard.Open(contentCtrl.composerText, TouchScreenKeyboardType.Default, true, false, false);
            }
            else
            {
                if(keyboard != null)
                {
                    keyboard.active = false;
                }
            }
        }
        else if(activatedAction == SDGUIAction.ResetProductTransform)
        {
            tempActionName = "ResetProductMovement";
            // The logged amount is the rounded distance moved: desiredPosition (3, 0, 4) logs "5".
            // Rotation goes back to 180° around Y.
            tempDictionary.Add("MovementAmount", Mathf.RoundToInt(AssetController.Instance.desiredPosition.magnitude).ToString());
            AssetController.Instance.desiredPosition = Vector3.zero;
            AssetController.Instance.currentAssetRotation = new Vector3(0, 180, 0);
            actionsCtrl.SetButtonVisibility(SDGUIAction.ResetProductTransform, false);
        }
        else if (activatedAction == SDGUIAction.CreateDynamicMarker)
        {
			// The asset scale is set to 2 before the user-defined target is built and tracking
			// starts; Scan sets it back to 1.
			AssetController.Instance.currentAssetScale = 2;

            GameObject tempDynamicMarkerController = GameObject.Find("UserDefinedTargetController");
            tempDynamicMarkerController.GetComponent<UserDefinedTargetEventHandler>().BuildNewTarget();
            AppController.Instance.StartTracking();
        }
        else if(activatedAction == SDGUIAction.ToggleLights)
        {
            if(actionsCtrl != null)
            {
                actionsCtrl.ToggleLights();
                AssetController.Instance.ToggleLights();
            }
        }
        else if(activatedAction == SDGUIAction.ToggleProductSheet)
        {   
            OpenWebView(NetworkController.webViewURLPrefix + NetworkController.webViewURLProductSheet + AssetController.Instance.GetCurrentProductID());
        }
        else if(activatedAction == SDGUIAction.NextProduct)
        {
            AssetController.Instance.ChangeNextProduct();
        }
        else if(activatedAction == SDGUIAction.PreviousProduct)
        {
            AssetController.Instance.ChangePreviousProduct();
        }
        else if(activatedAction == SDGUIAction.AddToCart)
        {
            tempActionName = "AddToCart";
            tempDictionary.Add("AddToCartURL", AppController.Instance.buyNowURL);

            EtceteraAndroid.showWebView(AppController.Instance.buyNowURL);
        }
        else if(activatedAction == SDGUIAction.Scan)
        {
            // Runs only if an ImageTracker exists. Tracking stops now and restarts one second
            // later through TurnTrackingOnDelayed, and the asset scale returns to 1.
            if(TrackerManager.Instance.GetTracker<ImageTracker>() != null)
            {
                AppController.Instance.StopTracking();
                StartCoroutine(TurnTrackingOnDelayed());
                Debug.Log("Stop Tracking");
                AssetController.Instance.currentAssetScale = 1;
            }
            
        }
        else if(activatedAction == SDGUIAction.ToggleInfo)
        {
            // Flips the shared flag and pushes the same value to all three panels so they stay in
            // step.
            infoVisible = !infoVisible;
            actionsCtrl.ToggleInfo(infoVisible);
            contentCtrl.ToggleInfo(infoVisible);
            statusCtrl.ToggleInfo(infoVisible);
        }
        else if(activatedAction == SDGUIAction.CancelTrialID)
        {
			// Marks the trial as cancelled, hides the popup, then restarts tracking through the
			// Scan branch.
			AssetController.Instance.trialCanceled = true;
            ToggleTrialIDPopup(false);
            ActivateAction(SDGUIAction.Scan);
        }
        else if(activatedAction == SDGUIAction.ApplyTrialID)
        {
            // The check runs only while a keyboard from ToggleKeyboard is held, and it is passed
            // an empty string.
            if(keyboard != null)
            {
                contentCtrl.CheckForTrialID("");
            }
        }

        if (tempActionName != string.Empty)
        {
            AppController.Instance.LogAnalyticsEvent(tempActionName, tempDictionary);
        }
            
    }

    #endregion

    IEnumerator TurnTrackingOnDelayed()
    {
        // A fixed one-second pause in scaled time between Scan stopping tracking and this restart.
        yield return new WaitForSeconds(1);
        AppController.Instance.StartTracking();
    }

    //Public autility fucntions
    #region Public functions

    //Public autility fucntions
    /// <summary>
    /// Toggles the product up and down arrow controls
    /// </summary>
    /// <param name="isEnabled"></param>
    public void ToggleProductArrows(bool isEnabled)
    {
        if (contentCtrl != null)
        {
            contentCtrl.ToggleProductArrows(isEnabled);
        }
    }

    public void ToggleTrialIDPopup(bool show)
    {
        if (contentCtrl != null)
        {
            contentCtrl.ToggleTrialIDPopup(show);
        }
    }
	
	public void UpdateMiniScaleHelp(float maxAmount, float currentAmount)
	{
		// Passes progress as a fraction: 3 of a maximum 4 becomes 0.75. With maxAmount 0, the
		// float division yields infinity or NaN rather than throwing.
		if(contentCtrl != null)
		{
			contentCtrl.UpdateMiniScaleHelp(currentAmount / maxAmount);
		}
	}
	
	public void ShowMiniScaleHelp()
	{
		if(contentCtrl != null)
		{
			contentCtrl.ShowMiniScaleHelp();
		}
	}
	
	public void HideMiniScaleHelp()
	{
		if(contentCtrl != null)
		{
			contentCtrl.HideMiniScaleHelp();
		}
	}
	
	public void SetFrameQuality(ImageTargetBuilder.FrameQuality newQuality)
	{
		// Maps tracker frame quality to the panel's indicator: HIGH 1, MEDIUM 2, LOW 3, NONE 0.
		// Any other value leaves it unchanged.
		if(newQuality == ImageTargetBuilder.FrameQuality.FRAME_QUALITY_HIGH)
		{
            contentCtrl.SetFrameQuality(1);
		}
		else if(newQuality == ImageTargetBuilder.FrameQuality.FRAME_QUALITY_MEDIUM)
		{
			contentCtrl.SetFrameQuality(2);
		}
		else if(newQuality == ImageTargetBuilder.FrameQuality.FRAME_QUALITY_LOW)
		{
			contentCtrl.SetFrameQuality(3);
		}
		else if(newQuality == ImageTargetBuilder.FrameQuality.FRAME_QUALITY_NONE)
		{
			contentCtrl.SetFrameQuality(0);
		}
	}
    #region Screenshot and sharing control

	public void ShowScreenshotUI()
	{
		// Swaps product controls for photo controls. Close, share and email appear, while tutorial
		// text and swatches hide, and HideProductRelatedButtons clears the rest.
		actionsCtrl.SetButtonVisibility(SDGUIAction.ClosePhoto, true);
		actionsCtrl.SetButtonVisibility(SDGUIAction.OpenShareComposer, true);
        actionsCtrl.SetButtonVisibility(SDGUIAction.Email, true);
		
		contentCtrl.ToggleTutorialText(false);

        SetColorSwatchVisibility(false);

        HideProductRelatedButtons();
	}

	public void HideScreenshotUI()
	{
		actionsCtrl.SetButtonVisibility(SDGUIAction.ClosePhoto, false);
		actionsCtrl.SetButtonVisibility(SDGUIAction.OpenShareComposer, false);
        actionsCtrl.SetButtonVisibility(SDGUIAction.Email, false);

		contentCtrl.ToggleTutorialText(true);

		// The AR camera restarts before ShowProductRelatedButtons, which still needs a current
		// track target to show anything.
		AppController.Instance.StartARCamera();

        ShowProductRelatedButtons();
	}

	public void ShowScreenshotTexture()
	{
        StartCoroutine(ShowScreenshotTextureRoutine());	
	}

	public void HideScreenshotTexture()
	{
		// Counterpart of ShowScreenshotTextureRoutine: hides the image, frees its memory and
		// clears screenShotVisible.
		contentCtrl.HideScreenShot();
		AssetController.Instance.ClearScreenshotFromMemory();
        screenShotVisible = false;
	}


    IEnumerator ShowScreenshotTextureRoutine()
    {
        // Polls at the end of each frame until AssetController reports the screenshot saved, then
        // stops the AR camera. screenShotVisible is set only when the content panel exists to show
        // the image.
        while(AssetController.Instance.screenshotSaved == false){
            yield return new WaitForEndOfFrame();
        }
        Debug.Log("ShowScreenshotTextureRoutine stopped ar camera");
        AppController.Instance.StopARCamera();

        if(contentCtrl != null)
        {
            contentCtrl.ShowScreenshot();
            screenShotVisible = true;
        }
    }

    #endregion

    #region Color swatch handling

    public bool screenShotVisible;
    /// <summary>
    /// Filled from ARCamera only in the AR-scene branch of Init, which then calls
    /// DisablePostProcessEffects.
    /// </summary>
    CC_Base[] ccEffects;

	public void EnablePostProcessEffects()
	{
		foreach(CC_Base effect in ccEffects)
		{
			effect.enabled = true;
		}
	}
	
	public void DisablePostProcessEffects()
	{
		if(ccEffects.Length > 0)
		{
			foreach(CC_Base effect in ccEffects)
			{
				effect.enabled = false;
			}
		}
	}

	public void SetColorSwatchVisibility(bool isVisible)
	{
		if(actionsCtrl != null)
		{
			// Started by name on the actions controller, so the coroutine runs on that component
			// and the string must match a coroutine method there.
			actionsCtrl.StartCoroutine("SetColorSwatchVisibility", isVisible);
		}
	}
	
	public void DestroyOldSwatches()
	{
		if(actionsCtrl != null)
		{
			actionsCtrl.DestroySwatches();
		}
	}
	
	public void CreateColorSwatch(AssetController.ColorSwatch newSwatch)
	{
		if(actionsCtrl != null)
		{
			actionsCtrl.CreateColorSwatch(newSwatch);
		}
	}


	public Texture2D GetColorSwatchSelectorTexture()
	{
	
		// Loads from Resources on every call. The as cast yields null if the asset is missing or
		// is not a Texture2D.
		return Resources.Load("ColorSwatchSelector") as Texture2D;
	}

	#endregion
	#region Marquee functions
    		
	public void StatusLabelShowProductName()
	{
		// Acts only in the AR scene and only once the status panel exists;
		// StatusLabelHideProductName mirrors this.
		if(Application.loadedLevelName == AppController.arSceneName)
		{
			if(statusCtrl != null)
			{
				statusCtrl.ShowProductName();
			}
		}
    }
    
    public void StatusLabelHideProductName()
    {
    	if(Application.loadedLevelName == AppController.arSceneName)
    	{
    		if(statusCtrl != null)
    		{
    			statusCtrl.HideProductName();
    		}
    	}
    }
	
	#endregion
	
	//used for hiding share button when keyboard up in sharing panel, set in the newer ios/native code section
	public void ToggleShareComposer(bool isEnabled)
	{
		contentCtrl.ToggleShareComposer(isEnabled);
	}
    #endregion

    void OnDrawGUI()
    {
        // Writes the stored and the reported device orientation as two GUILayout labels.
        GUILayout.Label("currentOrientation: " + currentOrientation);
        GUILayout.Label("Input.deviceOrientation: " + Input.deviceOrientation);
    }
}
