/*
 * Fetches the config JSON, the product JSON and a zipped HTML layout, leaving each JSON result in
 * previousDownload and previousStatus for callers that yield on these coroutines. Fresh downloads
 * are written to CacheController's disk cache. Cache reads are asynchronous, so the code polls
 * AssetController.loadedBytes each frame until the URL key appears, then removes it. The config
 * request is conditional: the stored Last-Modified value goes back as If-Modified-Since, and a 304
 * reply is served from cache. The layout zip is unpacked into persistentDataPath, where
 * webViewURLPrefix points at its index.html.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using AssemblyCSharp;
using Ionic.Zip;

public class NetworkController : MonoBehaviour
{
	/// <summary>
	/// Singleton reference, assigned in Awake and read through Instance.
	/// </summary>
	private static NetworkController instance;
	
	public static string mediaURL = "https://media.example/";
	private string configURL;
	private string productsURL;
	private string htmlLayoutURL;
	public static string webViewURLPrefix;
	
	public static string webViewURLMenuRoot;
	public static string webViewURLStartScreen;
	public static string webViewURLHelp;
	public static string webViewURLAbout;
	
	public static string webViewURLBrowse;
	public static string webViewURLProduct;
	public static string webViewURLProductSheet;
	
	public static string parentMenu;
	
	public string lastPath = string.Empty;
	
	/// <summary>
	/// Text of the last JSON fetched, decoded as UTF-8, so read it right after the download
	/// coroutine ends and before starting another.
	/// </summary>
	public string previousDownload;
	/// <summary>
	/// The status of the last response (0 when the request failed), or 200 after a cache load.
	/// </summary>
	public int previousStatus;

	public static NetworkController Instance { get { return instance; } }
	
	void Awake()
	{
		if (Instance != null)
		{
			Debug.Log("NetworkController found, destroying duplicate.");
			Destroy(this);
			return;
		}
		
		parentMenu = string.Empty;
		
		string onlineStatus = "offline";
		if(AppController.IsOnlineAvailable())
			onlineStatus = "online";
		
		webViewURLPrefix = Application.persistentDataPath + "/layout/index.html#/" + onlineStatus;
		webViewURLPrefix = "file://" + webViewURLPrefix;
		
		if (AppController.Instance.applicationName == "Jalrovex")
		{
			webViewURLMenuRoot = "/menu/root";
			webViewURLProductSheet = "/product_sheet/";
		}
		else
		{
			webViewURLMenuRoot = "/menu/root";
			webViewURLProductSheet = "/product/";
		}
		
		
		
		webViewURLMenuRoot = "/home";
		webViewURLStartScreen = "/startpage";
		webViewURLHelp = "/help";
		webViewURLAbout = "/about";
		
		webViewURLBrowse = "/browse/";
		webViewURLProduct = "/menu/";
		
		
		// Kept across scenes; OnLevelWasLoaded calls Init again after each load.
		DontDestroyOnLoad(this);
		instance = this;
		// DownloadConfig rebuilds this URL from the same parts before each download.
		configURL = mediaURL + "v2/live/" + AppController.Instance.applicationName + "/" + AppController.Instance.applicationVersion + "/config.json.gz";
	}
	
	// Use this for initialization
	void Start()
	{
		Init();
	}
	
	void OnLevelWasLoaded()
	{
		Init();
	}

	void Init()
	{
		
	}

	/// <summary>
	/// An empty string is ignored, keeping the previously set URL.
	/// </summary>
	public void SetProductURL(string url)
	{
		if (url != string.Empty)
			productsURL = url;
	}
	
	public void SetHTMLLayoutURL(string url)
	{
		if (url != string.Empty)
			htmlLayoutURL = url;
	}
	
	public IEnumerator DownloadConfig()
	{
		configURL = mediaURL + "v2/live/" + AppController.Instance.applicationName + "/" + AppController.Instance.applicationVersion + "/config.json.gz";
		// A launch parameter overrides the built config URL.
		if (AppController.Instance != null && (AppController.Instance.launchParams).ContainsKey("configURL"))
		{
			configURL = AppController.Instance.launchParams["configURL"];
		}
		// Forcing lets the config fall back to its cached copy when offline, even if offline mode
		// is off.
		yield return StartCoroutine(DownloadJSON(configURL, true));
	}

	
	public IEnumerator DownloadProducts()
	{
		if (AppController.Instance != null && (AppController.Instance.launchParams).ContainsKey("productURL"))
		{
			productsURL = AppController.Instance.launchParams["productURL"];
		}
		yield return StartCoroutine(DownloadJSON(productsURL));
	}	
	
	/// <summary>
	/// An empty URL returns at once, leaving previousDownload and previousStatus unchanged.
	/// </summary>
	private IEnumerator DownloadJSON(string url, bool forceOfflineIfNoConnection = false)
	{
		if (url == string.Empty)
			yield break;
		
		Debug.Log("DownloadJSON: " + url);
		
		// The cache is used before the network only when the URL is cached, offline mode or
		// forcing applies, and no connection is available; otherwise a request is made even for
		// cached URLs.
		if (CacheController.Instance.ProductIsCached(url))
		{
			if (AppController.Instance.useOfflineMode || forceOfflineIfNoConnection)
			{
				if (!AppController.IsOnlineAvailable())
				{
					yield return StartCoroutine(LoadJsonFromCache(url));
					yield break;
				}
			}
		}
		
		HTTP.Request httpRequest = new HTTP.Request("GET", url);
		// Only the config URL gets the conditional header; the exact string comparison also
		// matches a launch-parameter override, since DownloadConfig stored it in configURL. A 304 is
		// served from the cache, so the header goes only while the config is cached.
		if(url == configURL && PlayerPrefs.GetString("ConfigLastModified", string.Empty) != string.Empty && CacheController.Instance.ProductIsCached(url))
		{
			httpRequest.headers.Add("If-Modified-Since", PlayerPrefs.GetString("ConfigLastModified"));
			Debug.Log("Added 'If-Modified-Since' to the request headers: " + PlayerPrefs.GetString("ConfigLastModified"));
		}
		httpRequest.acceptGzip = true;
		httpRequest.Send();
		// Polls once per frame until the request finishes.
		while(!httpRequest.isDone)
		{
			yield return new WaitForEndOfFrame();
		}
		// A request that failed with an exception may have no response at all.
		previousStatus = httpRequest.response != null ? httpRequest.response.status : 0;
		// The stored value becomes the If-Modified-Since header of the next config request.
		if(httpRequest.response != null && url == configURL && httpRequest.response.headers.Get("Last-Modified") != string.Empty)
		{
			PlayerPrefs.SetString("ConfigLastModified", httpRequest.response.headers.Get("Last-Modified"));
			Debug.Log("Saved 'Last-Modified' to playerprefs: " + httpRequest.response.headers.Get("Last-Modified"));
		}
		// On an exception only previousStatus is written, so previousDownload keeps the value from
		// an earlier call.
		if (httpRequest.exception != null)
		{
			Debug.LogError(httpRequest.exception);
		}
		else if(httpRequest.response.status == 200)
		{
			
			Debug.Log( httpRequest.response.Text.Substring(0, Mathf.Min(200, httpRequest.response.Text.Length)) );
			Debug.Log("Status: " + httpRequest.response.status);
			previousDownload = System.Text.Encoding.UTF8.GetString(httpRequest.response.Bytes);
			
			if(CacheController.Instance != null)
			{
				// Overwrites the cached copy with the fresh bytes.
				CacheController.Instance.SaveBytesToDisk(httpRequest.response.Bytes, url, false, false);
			}
			
		}
		else if(httpRequest.response.status == 304)
		{
			// A 304 means the cached config is current; saveConfig is cleared and the cached bytes
			// fill previousDownload.
			AssetController.Instance.saveConfig = false;
			//load config from cache
			yield return StartCoroutine(LoadJsonFromCache(url));
		}
	}
	
	/// <summary>
	/// Loops until CacheController places the bytes under this URL key.
	/// </summary>
	private IEnumerator LoadJsonFromCache(string url)
	{
		CacheController.Instance.LoadBytesFromDisk(url);
		while(!AssetController.Instance.loadedBytes.ContainsKey(url))
		{
			yield return new WaitForEndOfFrame();
		}
		previousDownload = System.Text.Encoding.UTF8.GetString(AssetController.Instance.loadedBytes[url]);
		// Removing the entry makes a later load of the same URL wait for newly read bytes instead
		// of finding these.
		AssetController.Instance.loadedBytes.Remove(url);
		previousStatus = 200;
	}

	public IEnumerator LoadHTML()
	{
		if (AppController.Instance != null && (AppController.Instance.launchParams).ContainsKey ("layoutURL"))
		{
			htmlLayoutURL = AppController.Instance.launchParams["layoutURL"];
		}

		byte[] zipBytes = new byte[0];
		WWW htmlWWW = null;
		// A cached layout is always used and never re-downloaded.
		if(CacheController.Instance.ProductIsCached(htmlLayoutURL))
		{
			
			CacheController.Instance.LoadBytesFromDisk(htmlLayoutURL);
			while(!AssetController.Instance.loadedBytes.ContainsKey(htmlLayoutURL))
			{
				yield return new WaitForEndOfFrame();
			}
			zipBytes = AssetController.Instance.loadedBytes[htmlLayoutURL];
			AssetController.Instance.loadedBytes.Remove(htmlLayoutURL);
		}else{
			Debug.Log("Downloading HTML.");
			htmlWWW = new WWW(htmlLayoutURL);
			yield return htmlWWW;
			// A failed or empty download sets htmlFailed and extracts nothing.
			if (htmlWWW.error != null || htmlWWW.bytes.Length == 0)
			{
				AssetController.htmlFailed = true;
				htmlWWW.Dispose();
				yield break;
			}
			zipBytes = htmlWWW.bytes;
			CacheController.Instance.SaveBytesToDisk(zipBytes, htmlLayoutURL, false, false);
		}
		
		
		while(zipBytes.Length == 0)
		{
			yield return new WaitForEndOfFrame();
		}
		
		// The bytes go to a temporary zip file that ZipFile reads and is deleted after extraction.
		File.WriteAllBytes(Application.persistentDataPath + "/htmlLayout.zip" , zipBytes);
		try
		{
			using (ZipFile zip = ZipFile.Read(Application.persistentDataPath + "/htmlLayout.zip"))
			{
				foreach (ZipEntry entry in zip)
				{
					// Entries whose path resolves outside persistentDataPath are logged and skipped.
					if (!IsInsideFolder(Application.persistentDataPath, entry.FileName))
					{
						Debug.LogError("Skipping zip entry outside of the data folder: " + entry.FileName);
						continue;
					}
					entry.Extract(Application.persistentDataPath, ExtractExistingFileAction.OverwriteSilently);
				}
			}
		}
		finally
		{
			File.Delete (Application.persistentDataPath + "/htmlLayout.zip");
			if (htmlWWW != null)
				htmlWWW.Dispose();
		}
	}

	/// <summary>
	/// Resolves the entry against the base folder; with base "/data", "layout/index.html" gives
	/// "/data/layout/index.html" and passes, while "../x" gives "/x" and fails. Adding the
	/// separator stops "/data2/x" matching "/data".
	/// </summary>
	private static bool IsInsideFolder(string baseFolder, string entryName)
	{
		string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
		string baseWithSeparator = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
		string targetPath = Path.GetFullPath(Path.Combine(basePath, entryName));
		return targetPath == basePath || targetPath.StartsWith(baseWithSeparator, System.StringComparison.Ordinal);
	}
}
