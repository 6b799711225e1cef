/*
 * A persistent singleton that holds the app's feature switches and drives scene loading,
 * analytics, deep-link launches, AR camera control and string encryption. Awake keeps the first
 * instance, reads launch parameters and starts analytics sessions before publishing it through
 * Instance, and later copies destroy themselves. Init runs on Start and after every level load,
 * wiring up AR scene objects that StopARCamera and StartARCamera later rely on. Scene changes go
 * through LoadScene, which sets ViewController's scene type before the async load. A deep-link URL
 * stored in PlayerPrefs under "url" is checked half a second after each resume and turned into a
 * product change plus an analytics event.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;

public class AppController : MonoBehaviour {
	/*--------------------------------------------
	 * @description						CORE
	 *--------------------------------------------*/
	#region Core
	public static string arHelpURL = "http://www.jalrovex.example";
	public string applicationName;
	public string applicationVersion;
	public string applicationDisplayName;

	public bool useProductMovement;
	public bool useProductRotation;
	public bool useProductScaling;
	public bool useDynamicMarker;
	public bool useDimensionsOverlay;
	public bool useVirtualWalking;
	public bool useOfflineMode;
	public bool useCloudReco;
	public bool useProductArrows;
	public bool hasProductMenu;
	public bool useForcedTutorial;
	public bool useProductSheet;
	public bool hasStartScreen;
	public bool useBrandLogo;
	public bool useBuyNowButton;
	public bool usePositionalHelperBox;
	/// <summary>
	/// Defaults to opaque red.
	/// </summary>
	public Color positionalHelperBoxColor = new Color(1f, 0f, 0f, 1f);
	public bool downloadAllProductsOnLaunch;
	public bool useDownloadingLabels;
	public bool useProductMiniMode;
	public bool useIncrementalTextures;
	public bool hideBrowseButton;
	public bool useSlidingLoadingScreen;

	public static string startSceneName = "SDStartScene";
	public static string discoverSceneName = "SDDiscoverScene";
	public static string arSceneName = "SDARScene";
	public static string initialSceneName = "SDInitial";
	public static string viewerSceneName = "SD3DViewer";
	public bool scanMode = false;
	public bool showBuyNow = false;
	public string buyNowURL = "";
	
	public string twitterConsumer = string.Empty;
	public string twitterSecret = string.Empty;
	public string facebookAppID = string.Empty;
	public string facebookDisplayName = string.Empty;

	public string flurryID = string.Empty;
	public string googleAnalyticsID = string.Empty;

	/// <summary>
	/// Filled by ParseLaunchParams from the PlayerPrefs "launchParams" string.
	/// </summary>
	public Dictionary<string, string> launchParams = new Dictionary<string, string>();
	/// <summary>
	/// Maps a timed event name to its start time in whole seconds, rounded from Time.time; entries
	/// exist only while Google Analytics is configured.
	/// </summary>
	public Dictionary<string, float> analyticsTimers = new Dictionary<string, float>();

	private Color _loaderColor;
	#endregion
	/*--------------------------------------------
	 * @description						AR STUFF
	 *--------------------------------------------*/
	#region AR
	public GameObject cloudRecoPrefab;

	/// <summary>
	/// Created by Init in the AR scene when cloud recognition applies.
	/// </summary>
	[HideInInspector]
	public GameObject cloudRecoInstance;
	public GameObject imageTargetPrefab;
	#endregion
	/*--------------------------------------------
	 * @description						CONFIG ACTION
	 *--------------------------------------------*/
	#region Config Actions
	public string configAction = string.Empty;

	public static string ACTION_START = "start";
	public static string ACTION_UPGRADE = "upgrade";
	public static string ACTION_MENU = "menu";
	public static string ACTION_AR = "ar";

	#endregion

	public AnimationCurve enlargenProductCurve;
	public AnimationCurve shrinkProductCurve;

    public static bool appExtendedTracking;

    public bool lightsOn;
    public bool isProductDetailInfoVisible;
    public Font appFont;
    private static AppController instance;

    public bool launchedByWeb2App;
    private bool arCameraOn;
    /// <summary>
    /// Set by StopTracking and cleared by StartTracking.
    /// </summary>
    public bool forceLoseTarget;
    /// <summary>
    /// Found by Init only in the AR scene and null elsewhere until then, so the AR camera methods
    /// need Init to have run there first.
    /// </summary>
    private GameObject arCamera;
    private GameObject androidScreenRefreshObject;

    public DataSet dynamicMarkerDataSet;
    public string brandID;

    public static AppController Instance {
        get {
            return instance;
        }
    }

    /// <summary>
    /// Setting the colour also pushes it to every loader in the scene that opts in.
    /// </summary>
    public Color loaderColor {
        get {
            return _loaderColor;
        }
        set {
            _loaderColor = value;
            UpdateLoaderColors();
        }
    }

	private void UpdateLoaderColors() {
		// Only loaders whose readColorFromAppController is true are recoloured, through the shared
		// material, so every object using that material changes with it.
		UnityEngine.Object[] allLoaders = FindObjectsOfType(typeof(Loader));
		foreach (Loader load in allLoaders) {
			if (load.readColorFromAppController)
				load.renderer.sharedMaterial.SetColor("_Color", loaderColor);
		}
	}
	
	/*--------------------------------------------
	 * @description						SYSTEM
	 *--------------------------------------------*/
    #region System
    public void OnAndroidWebToApp(string uri) {
        Debug.Log("Launched from web2app: " + uri);
    }

    public bool LaunchedFromWeb2App() {
        // A non-empty "url" entry means a deep link is waiting; ApplyWeb2AppLaunch deletes it, so
        // each link is handled once.
        if (PlayerPrefs.GetString("url", string.Empty).Length > 0) {
            Debug.Log("Was launched by web2app.");
            return true;
        }
        
        Debug.Log("Was NOT launched by web2app.");
        return false;
    }

    /// <summary>
    /// Runs after a resume; the half-second wait gives the stored URL time to be written before it
    /// is read.
    /// </summary>
    private IEnumerator CheckWeb2AppAfterPause() {
        yield return new WaitForSeconds(0.5f);
        if (LaunchedFromWeb2App()) {
            ApplyWeb2AppLaunch();
        }
    }
 
	private void Awake() {
        // Destroy(this) removes only this component, and returning early keeps the duplicate from
        // parsing parameters or starting analytics again.
        if(Instance != null) {
		    Debug.Log("AppController found, destroying duplicate.");
		    Destroy(this);
		    return;
		}
		
		ParseLaunchParams();
		StartAnalytics();

		// With offline mode on and no network, cloud recognition is turned off for the session
		// before any scene uses it.
		if(useOfflineMode && !IsOnlineAvailable()) {
			useCloudReco = false;
		}
		
		DontDestroyOnLoad(this);
		// Instance is set last, so it stays null while the launch parameters are parsed and
		// analytics start.
		instance = this;
	}
	
	private void Start() {
		Init();
	}

	private void OnLevelWasLoaded() {
		Init();
	}

    public void OnApplicationPause(bool isPaused) {
		Debug.Log("OnApplicationPause : "+isPaused);
        // Only a resume, isPaused false, triggers the deep-link check.
        if (!isPaused) {
		    StartCoroutine(CheckWeb2AppAfterPause());
		}
	}
	
	public void OnApplicationQuit() {
		// Ends the Flurry session only when StartAnalytics could have opened one.
		if(flurryID != string.Empty) {
			FlurryAndroid.onEndSession();
		}
	}

    public void SetVerticalMovement(bool isEnabled) {
        Debug.Log("SetVerticalMovement: " + isEnabled);
    }
    #endregion


	/*--------------------------------------------
	 * @description						WEB2APP
	 *--------------------------------------------*/
	#region Web2App
	public void ApplyWeb2AppLaunch() {
        Dictionary<string, string> paramsObj = new Dictionary<string, string>();
		// Reading and then deleting the key consumes the link, so URLs that contain "authorize"
		// are also dropped for good.
		string query = PlayerPrefs.GetString("url");
		PlayerPrefs.DeleteKey("url");
		
		if (query.Contains("authorize")) {
			return;
		}
		
		string[] querySliced = query.Split(new char[]{'/', '?'});
		query = querySliced[querySliced.Length-1];
		string[] paramStrings = query.Split(new char[]{'&'});
		
		foreach(string paramStr in paramStrings) {
            Debug.Log("Param: " + paramStr);
            // Pieces without exactly one '=' are skipped, so "a=b=c" or a bare "flag" are ignored;
            // a repeated key keeps its last value.
            if (paramStr.Contains("=") && paramStr.Split(new char[] { '=' }).Length == 2) {
                string key = paramStr.Split(new char[] { '=' })[0];
                string value = paramStr.Split(new char[] { '=' })[1];
				paramsObj[key] = value;
            }
		}
        
		Dictionary<string, string> analyticsParams = new Dictionary<string, string>();
		analyticsParams.Add("URL", query);
		
		// productid takes priority, and the other id key is used only when productid is missing;
		// either one marks the launch as web2app.
		if(paramsObj.ContainsKey("productid")) {
			analyticsParams.Add("Product ID", paramsObj["productid"].ToString());
			AssetController.Instance.ChangeProductByCustomerID(paramsObj["productid"], true);
			launchedByWeb2App = true;
		}
		else if(paramsObj.ContainsKey("jalrovexid")) {
			AssetController.Instance.ChangeProductByID(paramsObj["jalrovexid"], true);
			launchedByWeb2App = true;
		}
		
		if(paramsObj.ContainsKey("ref")) {
			analyticsParams.Add("Referrer", paramsObj["ref"].ToString());
		}
		if(paramsObj.ContainsKey("via")) {
			analyticsParams.Add("Via", paramsObj["via"].ToString());
		}

        LogAnalyticsEvent("AppOpenFromWeb2App", analyticsParams);
        
		// Loads the AR scene unless it is already showing; from the initial scene it waits until
		// AssetController reports its first load done.
		if (Application.loadedLevelName != arSceneName) {
			if(Application.loadedLevelName != initialSceneName || AssetController.Instance.initLoaded) {
				scanMode = false;
				LoadScene(arSceneName);
			}
		}
	}
	#endregion


	/*--------------------------------------------
	 * @description						ANALYTICS
	 *--------------------------------------------*/
	#region Analytics
	private void StartAnalytics() {
		// Each service starts only when its ID is configured, and the logging methods check the
		// same IDs.
		if(flurryID != string.Empty) {
			FlurryAndroid.onStartSession(flurryID, false, false);
		}
		if(googleAnalyticsID != string.Empty) {
			EasyAnalytics.Instance.trackerWithTrackingId(googleAnalyticsID);
		}
	}

	public void LogAnalyticsScreen(string screenName) {
		if(googleAnalyticsID != string.Empty) {
			EasyAnalytics.Instance.sendView(screenName);
		}
	}

	public void LogAnalyticsEvent(string eventName) {
		LogAnalyticsEvent(eventName, new Dictionary<string, string>());
	}

	public void StopTimedAnalytics() {
		// Iterates a copy because LogAnalyticsTimedEvent removes entries, and removing from the
		// dictionary being enumerated would throw.
		Dictionary<string, float> activeTimersTemp = new Dictionary<string, float>(analyticsTimers);
		foreach(KeyValuePair<string, float> timedEventKeyValue in activeTimersTemp) {
			LogAnalyticsTimedEvent(timedEventKeyValue.Key, false);
		}
	}
	
	public void LogAnalyticsTimedEvent(string eventName, bool startEvent) {
		if(startEvent) {
			if(flurryID != string.Empty) {
				FlurryAndroid.logEvent(eventName);
			}
			if(googleAnalyticsID != string.Empty) {
				// Starting an event that is already running throws from Dictionary.Add, because
				// its name is still a key.
				analyticsTimers.Add(eventName, Mathf.Round(Time.time));
			}
		}
		else {
			if(analyticsTimers.ContainsKey(eventName)) {
				if(googleAnalyticsID != string.Empty) {
					// Times are whole seconds: a start at 12.6 s is stored as 13, a stop at 20.2 s
					// gives round(7.2) = 7, and 7000 ms is sent.
					EasyAnalytics.Instance.sendTiming(eventName, (long)(Mathf.Round(Time.time - analyticsTimers[eventName])*1000f), string.Empty, string.Empty);
					analyticsTimers.Remove(eventName);
				}
			}
		}
	}

	public void LogAnalyticsEvent(string eventName, Dictionary<string, string> parameters) {
		if(flurryID != string.Empty) {
			FlurryAndroid.logEvent(eventName, parameters);
		}
		if(googleAnalyticsID != string.Empty) {
			// Google Analytics takes only a label and an action, so the first two values the
			// dictionary enumerates fill them and the rest are dropped; an empty dictionary sends
			// both empty.
			int c = 0;
			string label = string.Empty;
			string action = string.Empty;
			foreach(KeyValuePair<string, string> pair in parameters) {
				
				if(c == 0) {
					label = pair.Value;
				}
				else if(c == 1) {
					action = pair.Value;
				}
				
				c++;
				if(c >= 2)
					break;
			}
			
			EasyAnalytics.Instance.sendEventWith(eventName, label, action, 0);
		}
	}
	
	private void ParseLaunchParams() {
		// Replaced on each call, so only the latest stored string counts.
		launchParams = new Dictionary<string, string>();
		
		string queryString = PlayerPrefs.GetString("launchParams");
		if(queryString != string.Empty) {
			// Expects "key=value;key2=value2"; empty segments are dropped, segments without
			// exactly one '=' are skipped, and a repeated key throws from Dictionary.Add.
			string[] paramSplit = queryString.Split(new char[]{';'}, StringSplitOptions.RemoveEmptyEntries);
			foreach(string paramString in paramSplit) {
				string[] valueSplit = paramString.Split(new char[]{'='});
				if(valueSplit.Length == 2) {
					launchParams.Add(valueSplit[0], valueSplit[1]);
				}
			}
		}
	}
	#endregion

    void Init() {
		// Does nothing outside the AR scene, so the AR camera fields keep whatever they last held.
		if(Application.loadedLevelName == arSceneName) {
			arCamera = GameObject.Find("ARCamera");
			
			// Cloud recognition is created whenever it is enabled or scan mode is off, and the
			// scene's CloudRecognition object is removed only in the remaining case.
			if(useCloudReco || !scanMode) {
				cloudRecoInstance = Instantiate(cloudRecoPrefab) as GameObject;
			}
			else if(GameObject.Find("CloudRecognition") != null) {
				Destroy(GameObject.Find("CloudRecognition"));
			}
			
			androidScreenRefreshObject = GameObject.Find("AndroidScreenRefreshObject");
			// Scan mode removes the user-defined target objects from the scene.
			if (scanMode) {
				if (GameObject.Find("UserDefinedTarget") != null) {
					Destroy(GameObject.Find("UserDefinedTarget"));
				}
				if (GameObject.Find("UserDefinedTargetController") != null) {
					Destroy(GameObject.Find("UserDefinedTargetController"));
				}
			} 
		}
    }

    public static bool IsOnlineAvailable() {
       	if (Application.internetReachability == NetworkReachability.NotReachable) {
			Debug.LogWarning("Internet not reachable!");
			return false;
		}
		return true;
    }
    
    #region Loaders / Actions
    public void LoadScene(string sceneName) {
        Debug.Log("LoadScene: " + sceneName);
		StartCoroutine(LoadAsyncScene(sceneName));
    }

	#region Native Message
	public static void DisplayNativeMessage(string title, string message) {
		// Alerts with a single "Ok" button, then writes title and message to the log.
		DisplayNativeMessage(title, message, new string[]{"Ok"});
        Debug.Log("###################################");
        Debug.Log(title);
        Debug.Log(message);
        Debug.Log("###################################");
	}
	
	public static void DisplayNativeMessage(string title, string message, string[] buttons) {
		// Shows only the first label, so an empty buttons array throws IndexOutOfRangeException.
		EtceteraAndroid.showAlert(title, message, buttons[0]);
	}
	#endregion
	
    public void RunConfigAction(string action) {
		// scanMode always mirrors useCloudReco before the action is dispatched, so every scene
		// loaded from here sees the same value.
		if(instance.useCloudReco) {
			instance.scanMode = true;
		}
		else {
			instance.scanMode = false;
		}

		Debug.Log("RunConfigAction : "+action);
        // An empty action counts as start, and any unknown action is kept in configAction while
        // the discover scene loads.
        if (action == string.Empty || action == ACTION_START) {
            instance.LoadScene(startSceneName);
        } else if (action == ACTION_MENU) {
			Instance.LoadScene(discoverSceneName);
        } else if (action == ACTION_UPGRADE) {
           // Only shows the alert; no scene is loaded for an upgrade.
           DisplayNativeMessage("New Version Available!", "You are using an old version of the application, please update and restart the application.", new string[]{"Update"});
        } else if (action == ACTION_AR) {
            Instance.LoadScene(arSceneName);
        } else {
            configAction = action;
			Instance.LoadScene(discoverSceneName);
        }
    }
    
    private IEnumerator LoadAsyncScene(string sceneName) {
		
		ViewController.Instance.CloseWebView();
		
		// Leaving the AR scene with the sliding screen on waits one second so the slide can play
		// before the load begins.
		if(Application.loadedLevelName == arSceneName && useSlidingLoadingScreen) {
			ViewController.Instance.contentCtrl.SlideLoadingScreen();
			yield return new WaitForSeconds(1f);
		}
		
		if(sceneName == arSceneName) {
			ViewController.Instance.currentSceneType = ViewController.SceneType.AR;
		} else if (sceneName == discoverSceneName) {
			// Leaving the AR scene for discover or start clears the web2app flag, but moving into
			// AR keeps it.
			if(Application.loadedLevelName == arSceneName) {
				launchedByWeb2App = false;
			}
            ViewController.Instance.currentSceneType = ViewController.SceneType.Discover;
		} else if (sceneName == startSceneName) {
            if(Application.loadedLevelName == arSceneName) {
				launchedByWeb2App = false;
			}
            ViewController.Instance.currentSceneType = ViewController.SceneType.Start;
		}
		yield return Application.LoadLevelAsync(sceneName);
    }
    #endregion
    
    #region EncryptionStuff
	private static readonly string passwordHash = "PASSWORD_PLACEHOLDER";
	private static readonly string salt = "SALT_PLACEHOLDER";
	private static readonly string viKey = "IV_PLACEHOLDER16";
	
	public static string Encrypt(string plainText) {
		byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
		// PBKDF2 with the salt's ASCII bytes gives 32 bytes, which is a 256-bit key; the IV string
		// must encode to 16 ASCII bytes to match Rijndael's default 128-bit block.
		byte[] keyBytes = new Rfc2898DeriveBytes(passwordHash, Encoding.ASCII.GetBytes(salt)).GetBytes(32);
		// Zero padding fills the last block with zero bytes, so a 5-byte input becomes one 16-byte
		// block, which is 24 Base64 characters.
		var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
		
		var encryptor = symmetricKey.CreateEncryptor(keyBytes, Encoding.ASCII.GetBytes(viKey));
		byte[] cipherTextBytes;
		
		using (var memoryStream = new MemoryStream()) {
			using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write)) {
				cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
				// FlushFinalBlock writes the padded last block, so the stream is read only after
				// it.
				cryptoStream.FlushFinalBlock();
				cipherTextBytes = memoryStream.ToArray();
				cryptoStream.Close();
			}
			memoryStream.Close();
		}
		
		return Convert.ToBase64String(cipherTextBytes);
	}
	
	public static string Decrypt(string encryptedText) {
		byte[] cipherTextBytes = Convert.FromBase64String(encryptedText);
		byte[] keyBytes = new Rfc2898DeriveBytes(passwordHash, Encoding.ASCII.GetBytes(salt)).GetBytes(32);
        // Padding is set to None because the zero bytes added by Encrypt are removed by the
        // TrimEnd below, which also drops any NUL characters the original text ended with.
        var symmetricKey = new RijndaelManaged { Mode = CipherMode.CBC, Padding = PaddingMode.None };
		
		var decryptor = symmetricKey.CreateDecryptor(keyBytes, Encoding.ASCII.GetBytes(viKey));
		var memStream = new MemoryStream(cipherTextBytes);
		var cryptoStream = new CryptoStream(memStream, decryptor, CryptoStreamMode.Read);
		// Ciphertext is never shorter than its plaintext, so a buffer of the ciphertext's length
		// is big enough.
		byte[] plainTextBytes = new byte[cipherTextBytes.Length];
		
		int decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
		memStream.Close();
		cryptoStream.Close();
		
		return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray());
	}
	#endregion

    #region ARMethods
    public void StopARCamera() {
        Debug.Log("StopARCamera()");
        
        // Stops the camera device first, then hides the refresh object and the AR camera that Init
        // found; both fields must be set or this throws.
        CameraDevice.Instance.Stop();
        androidScreenRefreshObject.SetActive(false);
        if (arCamera.activeSelf)
            arCamera.SetActive(false);
    }

    public void StopTracking() {
        if(Application.loadedLevelName == arSceneName) {
            Instance.forceLoseTarget = true;
            // Only acts in the AR scene, where the tracker exists; forceLoseTarget is set first so
            // other code sees the loss before tracking stops.
            TrackerManager.Instance.GetTracker<ImageTracker>().Stop();
        }
    }

    public void StartTracking() {
        if(Application.loadedLevelName == arSceneName) {
            Instance.forceLoseTarget = false;
            TrackerManager.Instance.GetTracker<ImageTracker>().Start();
            // Image tracking resumes, but the tracker's target finder stays stopped.
            TrackerManager.Instance.GetTracker<ImageTracker>().TargetFinder.Stop();
        }
    }

    public void SetCameraFocus() {
        // Tries continuous autofocus, then triggered autofocus, and falls back to normal focus
        // only if both fail.
        if (CameraDevice.Instance != null && !CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO))
            if (!CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO))
                CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL);
    }

    public void StartARCamera() {

        Debug.Log("StartARCamera()");
        // The order matters: the camera object is shown before the device starts, and focus and
        // tracking are set only after the device is running.
        if (!arCamera.activeSelf) arCamera.SetActive(true);
        androidScreenRefreshObject.SetActive(true);

        CameraDevice.Instance.Start();
        SetCameraFocus();
        StartTracking();

    } 
    #endregion

    public void TakeScreenshot() {
        // Saves the screenshot through AssetController before the screenshot UI and texture are
        // shown.
        AssetController.Instance.SaveScreenshot();
        ViewController.Instance.ShowScreenshotUI();
        ViewController.Instance.ShowScreenshotTexture();
    }

    public void HideScreenshot() {
        ViewController.Instance.HideScreenshotUI();
        ViewController.Instance.HideScreenshotTexture();    
    }
}
