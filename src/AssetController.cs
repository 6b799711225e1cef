/*
 * Singleton Unity component that downloads the app config and product list, hands their values to
 * other controllers, and fetches, caches and builds the 3D product shown on a tracked marker.
 * Startup runs InitDownloadRoutine: config first, then products, then layout. After that,
 * InitialiseVisualProduct reads one product's JSON into a VisualProduct. LoadVisualData then loads
 * the shadow, meshes, textures and swatches through the cache, waiting for disk reads by polling
 * the shared loadedBytes dictionary. CreateModel builds the meshes under the marker and
 * SetMaterial builds textures from the cache; ClearVisualProductFromMemory and RemoveTarget tear
 * everything down when the product or marker changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityThreading;
using MiniJSON;

public class AssetController : MonoBehaviour {
	
	/// <summary>
	/// One downloadable texture for the material at textureIndex of the mesh at meshIndex.
	/// resolution defaults to 2, so an entry built without an explicit resolution is found on the
	/// second step of GetTextureURLByResolution's search, which starts at 1 and doubles. An empty
	/// URL marks a slot that has no file.
	/// </summary>
	public class TextureInfo {
		public int meshIndex;
		public int textureIndex;
		public string URL = string.Empty;
		public int resolution = 2;
	}
	
	/// <summary>
	/// Everything loaded for the one product on display. Arrays such as mesh, meshURL,
	/// textureAmount and instancedRenderers are indexed by model position in the product's
	/// ar.models list. The dictionaries are keyed by that same mesh index and hold one entry per
	/// material of that model. The loader flags are raised in order by the loaders and read by
	/// LoadVisualData and LoadVisualProductByID to decide when the model can be shown.
	/// </summary>
	public class VisualProduct {
		public int meshAmount;
		public Mesh[] mesh;
		public string[] meshURL;
		
		// Rendering prefab
		public MeshRenderer shadowMeshInstance;
		/// <summary>
		/// Filled by CreateModel, one renderer per mesh; it stays null-filled until the model is
		/// built, which ToggleProductMeshVisiblity and SetMaterial depend on.
		/// </summary>
		public MeshRenderer[]	instancedRenderers;
		
		
		/// <summary>
		/// Material count per mesh. LoadVisualProductTextures stops when no mesh has a material at
		/// the current round's index.
		/// </summary>
		public int[] textureAmount;
		public int currentResolution;
		
		public string baseBuyNowURL;
		public string brandURL;
		
		// SHADOW PLANE
		
		// Mesh
		public Mesh shadowPlane;
		/// <summary>
		/// Shadow URLs already carry the mediaURL prefix; the lights texture URL is set only for
		/// two_state products that supply a second shadow texture.
		/// </summary>
		public string shadowPlaneURL;
		
		//Texture
		public Texture2D shadowPlaneTexture;
		public string shadowPlaneTextureURL;
		public string shadowPlaneTextureLightsURL;
		
		// Shadow plane bools
		public bool hasShadow;
		public bool hasLights;
		
		// OCCLUDING PLANE
		public bool hasOcclusion;
		
		/// <summary>
		/// Created by CreateModel only for occlusion products, and destroyed by
		/// ClearVisualProductFromMemory when hasOcclusion is set.
		/// </summary>
		public GameObject occluderObject;
		
		public Dictionary<int, Texture2D[]> texture = new Dictionary<int, Texture2D[]>();
		public Dictionary<int, Texture2D[]> textureLights = new Dictionary<int, Texture2D[]>();
		public Dictionary<int, VideoTextureInfo[]> videoTextures = new Dictionary<int, VideoTextureInfo[]>();
		public Dictionary<int, Texture2D[]> textureSpecular = new Dictionary<int, Texture2D[]>();
		public Dictionary<int, Texture2D[]> textureSpecularLights = new Dictionary<int, Texture2D[]>();
		public Dictionary<int, LiveTextureInfo[]> textureRealtimeInfo = new Dictionary<int, LiveTextureInfo[]>();
		public Dictionary<int, Texture2D[]> textureNormal = new Dictionary<int, Texture2D[]>();
		/// <summary>
		/// Flat lists of texture entries. A mesh/material slot is found by searching on meshIndex
		/// and textureIndex, and on resolution for incremental textures. Video URLs are stored in
		/// diffuseTextures too.
		/// </summary>
		public List<TextureInfo> diffuseTextures = new List<TextureInfo>();
		public List<TextureInfo> diffuseLightsTextures = new List<TextureInfo>();
		public List<TextureInfo> specularTextures = new List<TextureInfo>();
		public List<TextureInfo> specularLightsTextures = new List<TextureInfo>();
		public List<TextureInfo> normalTextures = new List<TextureInfo>();
		
		/// <summary>
		/// Per mesh, the upper-case kind of each material (OPAQUE, TRANSPARENT, LIVEMATERIAL, VIDEO
		/// or whatever the product's mode holds); SetMeshShader and SetMaterial branch on these
		/// strings. A material without a mode key leaves its entry null.
		/// </summary>
		public Dictionary<int, string[]> textureType = new Dictionary<int, string[]>();
		/// <summary>
		/// Per-material buy-now link. The entry is null when the material has none, and SetMaterial
		/// then falls back to baseBuyNowURL.
		/// </summary>
		public Dictionary<int, string[]> materialBuyNowURL = new Dictionary<int, string[]>();
		
		public List<ColorSwatch> swatches = new List<ColorSwatch>();
		
		// Basic info about the product.
		public string id;
		
		// Loaded statuses
		public bool meshesInitLoaded;
		/// <summary>
		/// texturesInitLoaded is set after the first round of textures (material 0 of every mesh)
		/// is cached, while later rounds may still be downloading. texturesFullyLoaded follows once
		/// every round is done.
		/// </summary>
		public bool texturesInitLoaded;
		public bool swatchesInitLoaded;
		public bool texturesFullyLoaded;
		
		/// <summary>
		/// Raised by LoadVisualData when the shadow, meshes, first textures and first swatches
		/// loaded without error. ClearVisualProductFromMemory tears the product down only when this
		/// is set.
		/// </summary>
		public bool isInitiallyLoaded;
		public bool isFullyLoaded;
		
		public int swatchAmount;
		
		/// <summary>
		/// Becomes true only when one mesh has at least two swatches, as decided in
		/// SetVisualProductAmountsAndURLs.
		/// </summary>
		public bool showSwatches = false;
		
		/// <summary>
		/// Display strings for the dimensions overlay; an empty string means that line is not
		/// drawn.
		/// </summary>
		public string width;
		public string height;
		public string depth;
		
		public bool useVerticalMovement = false;
		public bool showScale = false;
		
		
	}
	
	public class VideoTextureInfo {
		public bool isPlaying;
		
		public VideoTextureInfo() {
			isPlaying = false;
		}
	}
	
	/// <summary>
	/// Selectable material thumbnail tied to one mesh and material slot. CreateColorSwatch sets
	/// isLoaded once the swatch texture exists and the matching diffuse texture is cached.
	/// SetMaterial keeps isSelected exclusive per mesh, and RefreshMaterial re-applies the selected
	/// swatches.
	/// </summary>
	public class ColorSwatch {
		public string swatchURL;
		public int meshIndex;
		public int textureIndex;
		public Texture2D swatchTexture;
		public bool isSelected;
		public string categoryName;
		public string textureName;
		public bool isLoaded;
	}
	
	/// <summary>
	/// Shader parameters for a LIVEMATERIAL slot, copied to the material by SetMaterial. The
	/// constructor values are what the material gets when the product JSON omits a field: white
	/// colours, no specular intensity or fresnel, sharpness 4, and a tile factor of 1 on every map.
	/// </summary>
	public class LiveTextureInfo {
		public Color diffuseColor;
		public Color specColor;
		public float specIntensity;
		public float specSharpness;
		public float fresnelStrength;
		public float diffuseTileX;
		public float diffuseTileY;
		public float normalTileX;
		public float normalTileY;
		public float specularTileX;
		public float specularTileY;
		
		public LiveTextureInfo() {
			diffuseColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			specColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
			specIntensity = 0.0f;
			specSharpness = 4.0f;
			fresnelStrength = 0.0f;
			diffuseTileX = 1.0f;
			diffuseTileY = 1.0f;
			normalTileX = 1.0f;
			normalTileY = 1.0f;
			specularTileX = 1.0f;
			specularTileY = 1.0f;
		}
	}
	
	/// <summary>
	/// How CreateShadowTextureFromBytes fades the shadow alpha: by distance from the texture
	/// centre, or within shadowFadeEdgePixels of each border.
	/// </summary>
	public enum ShadowFadeMode {
		SMOOTH_CIRCLE,
		SMOOTH_EDGES
	}
	
	/// <summary>
	/// Set by the first Awake; any later copy destroys itself.
	/// </summary>
	private static AssetController _instance;
	/// <summary>
	/// Starting formats for new textures. CreateProductTextureFromBytes picks the opaque format
	/// only for OPAQUE materials; swatches, shadows, live materials and every other type use the
	/// transparent one.
	/// </summary>
	private static TextureFormat OPAQUE_FORMAT = TextureFormat.PVRTC_RGB4;
	private static TextureFormat TRANSPARENT_FORMAT = TextureFormat.ARGB32;
	
	public static AssetController Instance {
		get {
			return _instance;
		}
	}
	/// <summary>
	/// Returns the config's upgradeURL, or an empty string before the config is parsed or when the
	/// key is absent.
	/// </summary>
	public string updateURL {
		get {
			return GetUpdateURL();
		}
	}
	public string screenshotFileName = "screenshot.png";
	
	public bool isConfigLoaded;
	public bool isProductInfoLoaded;
	
	public Texture2D screenshotTexture;
	
	/// <summary>
	/// Product JSON objects in download order. currentProductIndex indexes into this list, and most
	/// readers assume that index is valid.
	/// </summary>
	public List<Dictionary<string, object>> productList = new List<Dictionary<string, object>>();
	
	/// <summary>
	/// Holds -1 until something chooses a product; TrackTarget turns -1 into 0.
	/// </summary>
	public int currentProductIndex;
	private Dictionary<string, object> configDict;
	
	private VisualProduct currentVisualProduct;
	private Material _baseMaterial;
	private Material _baseTransparentMaterial;
	private Material _baseShadowMaterial;
	private Material _baseReflectiveMaterial;
	private Material _baseLightMaterial;
	private Material _occludingMaterial;
	private Material _chromeMaterial;
	private Material _glassMaterial;
	private Material _brushedSteelMaterial;
	/// <summary>
	/// Each material property loads its asset from Resources on first use and caches the reference.
	/// SetMeshShader and ToggleLightsRoutine instantiate copies, so per-renderer changes made there
	/// do not touch the cached asset.
	/// </summary>
	public Material baseMaterial {
		get {
			if(_baseMaterial == null) {
				_baseMaterial = GetMaterialFromResources("Opaque");
			}
			return _baseMaterial;
		}
		private set {
			_baseMaterial = value;
		}
	}
	public Material baseTransparentMaterial {
		get {
			if(_baseTransparentMaterial == null) {
				_baseTransparentMaterial = GetMaterialFromResources("Transparent");
			}
			return _baseTransparentMaterial;
		}
		private set {
			_baseTransparentMaterial = value;
		}
	}
	public Material baseShadowMaterial {
		get {
			if(_baseShadowMaterial == null) {
				_baseShadowMaterial = GetMaterialFromResources("Shadow");
			}
			return _baseShadowMaterial;
		}
		private set {
			_baseShadowMaterial = value;
		}
	}
	public Material baseReflectiveMaterial {
		get {
			if(_baseReflectiveMaterial == null) {
				_baseReflectiveMaterial = GetMaterialFromResources("Marmo");
			}
			return _baseReflectiveMaterial;
		}
		private set {
			_baseReflectiveMaterial = value;
		}
	}
	public Material baseLightMaterial {
		get {
			if(_baseLightMaterial == null) {
				_baseLightMaterial = GetMaterialFromResources("Lights");
			}
			return _baseLightMaterial;
		}
		private set {
			_baseLightMaterial = value;
		}
	}
	public Material occludingMaterial {
		get {
			if(_occludingMaterial == null) {
				_occludingMaterial = GetMaterialFromResources("Occlude");
			}
			return _occludingMaterial;
		}
		private set {
			_occludingMaterial = value;
		}
	}
	public Material chromeMaterial {
		get {
			if(_chromeMaterial == null) {
				_chromeMaterial = GetMaterialFromResources("Chrome");
			}
			return _chromeMaterial;
		}
		private set {
			_chromeMaterial = value;
		}
	}
	public Material glassMaterial {
		get {
			if(_glassMaterial == null) {
				_glassMaterial = GetMaterialFromResources("Glass");
			}
			return _glassMaterial;
		}
		private set {
			_glassMaterial = value;
		}
	}
	public Material brushedSteelMaterial {
		get {
			if(_brushedSteelMaterial == null) {
				_brushedSteelMaterial = GetMaterialFromResources("BrushedSteel");
			}
			return _brushedSteelMaterial;
		}
		private set {
			_brushedSteelMaterial = value;
		}
	}
	
	/// <summary>
	/// Marker object whose product is being loaded or shown; null means no product should be built.
	/// Loaders check it after each wait, so work for a lost marker is still cached to disk but is
	/// not turned into meshes or textures.
	/// </summary>
	public GameObject currentTrackTarget;
	
	/// <summary>
	/// Guard against overlapping loads. LoadVisualProductByID sets it and clears it at every exit;
	/// RemoveTarget and the failure paths of LoadVisualData also clear it.
	/// </summary>
	public bool loadingProductData;
	
	/// <summary>
	/// Y rotation driven by SpinProductRoutine; CreateModel resets it to 180 degrees.
	/// </summary>
	public Vector3 currentAssetRotation;
	
	public bool screenshotSaved;
		
	public GameObject visualProduct;
	
	/// <summary>
	/// Product offset requested by movement gestures; it is reset to zero on every product change.
	/// </summary>
	public Vector3 desiredPosition;
	
	public float currentAssetScale; // 1 is "full scale". In ProductMini 0 < DesiredScale < 1
	public float currentBaseScale; // Scale from the backend
	
	/// <summary>
	/// Inspector settings for CreateShadowTextureFromBytes. shadowFadeAmount is the most alpha
	/// removed in the faded area, and the curve maps the normalised distance from the centre to a
	/// fraction of that amount.
	/// </summary>
	public AnimationCurve shadowFadeCurve;
	public ShadowFadeMode shadowFadeMode;
	public float shadowFadeAmount;
	public int shadowFadeEdgePixels;
	
	private string productURL;
	/// <summary>
	/// Static flag that InitDownloadRoutine clears before LoadHTML and checks after it.
	/// </summary>
	public static bool htmlFailed;
	public string currentMarker;
	public Texture2D brandLogo;
	
	private UnityThreading.ActionThread fileThread;
	
	/// <summary>
	/// A trial-delayed LoadVisualProductByID waits until correctTrialID is true, and gives up when
	/// trialCanceled is set.
	/// </summary>
	public bool correctTrialID;
	public bool trialCanceled;
	
	private bool allowIDChange = false; // Used in ID selection trials
	
	/// <summary>
	/// Empty while loading succeeds. Any loader that fails stores a message here, and every waiting
	/// loop checks it to stop.
	/// </summary>
	private string downloadError;
	
	/// <summary>
	/// loadingStartedTime is taken at the start of LoadVisualData. loadingTime is reported to
	/// analytics by CreateModel, rounded to whole seconds.
	/// </summary>
	private float loadingTime;
	private float loadingStartedTime;
	
	private bool enlargening;
	private bool shrinking;
	
	private bool firstPhoto;
	
	/// <summary>
	/// Raw text of the last config and products downloads, copied from
	/// NetworkController.previousDownload.
	/// </summary>
	private string configJSON;
	private string productsJSON;
	
	/// <summary>
	/// Decides whether InitDownloadRoutine writes the raw config to disk right after it downloads;
	/// it is set true just before the download.
	/// </summary>
	public bool saveConfig;
	
	/// <summary>
	/// Hand-off point for disk reads. A loader asks CacheController.LoadBytesFromDisk for a URL,
	/// polls until this dictionary has that URL as a key, uses the bytes and removes the key, so
	/// the same URL can be loaded again later.
	/// </summary>
	public Dictionary<string, byte[]> loadedBytes = new Dictionary<string, byte[]>();
	/// <summary>
	/// Product ids of the current marker, in config order. ChangeNextProduct and
	/// ChangePreviousProduct step through this list when cloud recognition is used.
	/// </summary>
	public List<string> currentMarkersProductIDs = new List<string>();
	
	public List<string> trialMarkerIDs = new List<string>();
	
	/// <summary>
	/// Set by CreateModel in mini mode and cleared by ReturnTrueSizeFromMini once full scale is
	/// restored.
	/// </summary>
	public bool isProductMini;
	/// <summary>
	/// Set once InitDownloadRoutine has finished everything except running the config action.
	/// </summary>
	public bool initLoaded;
	
	// Different urls and other things to position elements on screen
	public Vector3[] productCornerVectors = new Vector3[8];
	/// <summary>
	/// Offsets read from ar.positionOffset and ar.rotationOffset by GetBackendTransform.
	/// </summary>
	public Vector3 backendAssetPosition = Vector3.zero;
	public Vector3 backendAssetRotation = Vector3.zero;
	/// <summary>
	/// Material key that holds each swatch image URL; Awake sets it again.
	/// </summary>
	public string swatchKey = "swatchURL2x";
	
	private float spinDelta;
	private string previousBrandURL = string.Empty; // If the brand url is same, don't reload brand texture.
	/// <summary>
	/// Maps a marker id to its product ids, built by GetMarkerProducts. The first config entry that
	/// names a marker owns it.
	/// </summary>
	private Dictionary<string, List<string>> markerProducts = new Dictionary<string, List<string>>();
	
	void Awake() {
		// The trial marker ids are added before the duplicate check, so every instance fills its
		// own list before a duplicate destroys itself.
		swatchKey = "swatchURL2x";
		
		trialMarkerIDs.Add("8a24fe11943f4d27a8a9a6d056e4170c"); // Panda
		trialMarkerIDs.Add("10a740caf089469f9edba61e51e216ee"); // Gem
		
		// A second AssetController removes only its own component and returns, leaving the
		// singleton and its state untouched. The first instance resets its loading state, survives
		// scene loads and becomes Instance.
		if(Instance != null) {
			Debug.Log("AssetController found, destroying duplicate.");
			Destroy(this);
			return;
		}	
		
		loadingProductData = false;
		currentAssetScale = 1.0f;
		currentBaseScale = 1.0f;
		firstPhoto = true;
		currentProductIndex = -1;
		DontDestroyOnLoad(this);
		
		_instance = this;
	}
	
	// Use this for initialization
	void Start () {
		// Init runs for the first scene through Start and again for each later scene through
		// OnLevelWasLoaded, because this object survives scene loads.
		Init();
	}
	
	void OnLevelWasLoaded() {
		Init();
	}
	
	private string GetUpdateURL() {
		if(configDict != null && configDict.ContainsKey("upgradeURL")) {
			return configDict["upgradeURL"].ToString();
		}
		return string.Empty;
	}
	
	void Init() {
		// Offline mode is restored from PlayerPrefs first. SetFeaturesFromConfig writes it only
		// after a config arrives, and the network decision below already needs it.
		if(PlayerPrefs.HasKey("UseOfflineMode")) {
			if(PlayerPrefs.GetInt("UseOfflineMode") == 0) {
				AppController.Instance.useOfflineMode = false;
			}
			else {
				AppController.Instance.useOfflineMode = true;
			}
		}
		// The start and viewer scenes run the download routine when online or in offline mode,
		// otherwise they only show a message. The AR scene instead drops any product left over
		// from the previous scene.
		if(Application.loadedLevelName == AppController.initialSceneName || Application.loadedLevelName == AppController.viewerSceneName) {
			if(AppController.IsOnlineAvailable()) {
				StartCoroutine(InitDownloadRoutine());
			}
			else if(AppController.Instance.useOfflineMode){
				AppController.DisplayNativeMessage("Offline mode", "You are in offline mode, you can only see products that you have previously downloaded.");
				StartCoroutine(InitDownloadRoutine());
			}
			else {
				AppController.DisplayNativeMessage("No internet connection!", "You need an internet connection to use this application properly.");
			}
		}
		else if(Application.loadedLevelName == AppController.arSceneName) {
			// We're in the augmented world
			currentMarker = string.Empty;
			if(currentVisualProduct != null) {
				ClearVisualProductFromMemory();
			}
		}
	}
	
	private Material GetMaterialFromResources(string materialName) {
		// Loads Resources/Materials/Jalrovex followed by the given name. The cast yields null when
		// the asset is missing or is not a Material.
		return Resources.Load("Materials/Jalrovex" + materialName) as Material;
	}
	
	public void ToggleProductMeshVisiblity(bool isVisible) {
		// Does nothing during a load or before CreateModel has filled instancedRenderers. The
		// shadow renderer follows the same visibility.
		if(currentVisualProduct != null) {
			if(!loadingProductData) {
				if(currentVisualProduct.instancedRenderers != null) {
					foreach(MeshRenderer mr in currentVisualProduct.instancedRenderers) {
						mr.renderer.enabled = isVisible;
					}
					if(currentVisualProduct.shadowMeshInstance != null) {
						currentVisualProduct.shadowMeshInstance.renderer.enabled = isVisible;
					}
				}
			}
		}
	}
	
	// This function is for when product index is changed.
	private void ClearVisualProductFromMemory() {
		// Callers must check currentVisualProduct for null. Teardown happens only for an initially
		// loaded product, but the garbage collection and unused-asset unload at the end run every
		// time. Meshes and shadow assets are destroyed immediately so their memory is released
		// before the next product loads. The per-mesh texture dictionaries are not emptied here;
		// SetVisualProductAmountsAndURLs overwrites the entries for each mesh index of the next
		// product.
		if(currentVisualProduct.isInitiallyLoaded) {
			currentVisualProduct.isInitiallyLoaded = false;
			currentVisualProduct.isFullyLoaded = false;
			
			currentVisualProduct.texturesInitLoaded = false;
			currentVisualProduct.meshesInitLoaded = false;
			currentVisualProduct.swatchesInitLoaded = false;
			
			for(int i = 0; i < currentVisualProduct.meshAmount; i++) {
				DestroyImmediate(currentVisualProduct.mesh[i]);
			}
			
			currentVisualProduct.mesh = null;
			for(int i = 0; i < currentVisualProduct.meshAmount; i++) {
				DestroyImmediate(currentVisualProduct.instancedRenderers[i]);
			}
			currentVisualProduct.instancedRenderers = null;
			if(currentVisualProduct.hasOcclusion) {
				DestroyImmediate(currentVisualProduct.occluderObject);
				currentVisualProduct.occluderObject = null;
			}
			DestroyImmediate(currentVisualProduct.shadowPlane);
			DestroyImmediate(currentVisualProduct.shadowPlaneTexture);
			
			
			// Swatch buttons are removed from the UI before the swatch list they display is
			// cleared.
			ViewController.Instance.DestroyOldSwatches();
			currentVisualProduct.swatches.Clear();
			// TrimExcess drops the lists' backing arrays, so a product with many textures does not
			// leave that capacity allocated.
			currentVisualProduct.swatches.TrimExcess();
			
			currentVisualProduct.diffuseTextures.Clear();
			currentVisualProduct.diffuseTextures.TrimExcess();
			
			currentVisualProduct.diffuseLightsTextures.Clear();
			currentVisualProduct.diffuseLightsTextures.TrimExcess();
			
			currentVisualProduct.specularTextures.Clear();
			currentVisualProduct.specularTextures.TrimExcess();
			
			currentVisualProduct.specularLightsTextures.Clear();
			currentVisualProduct.specularLightsTextures.TrimExcess();
			
			currentVisualProduct.normalTextures.Clear();
			currentVisualProduct.normalTextures.TrimExcess();
			
			currentVisualProduct.shadowPlane = null;
			currentVisualProduct.shadowPlaneTexture = null;
			// The product root built by CreateModel is destroyed last; its children include the
			// renderers destroyed above.
			DestroyImmediate(visualProduct);
			
			if(GameObject.Find("GroundPlane") != null) {
				Destroy(GameObject.Find("GroundPlane"));
			}
			Debug.Log("Cleared item from memory.");
		}

		System.GC.Collect();
		Resources.UnloadUnusedAssets();
	}
	
	void Update () {
	}
	
	public void ApplyVirtualWalking(float walkAmount) {
		// Moves along the camera's backward direction at a tenth of the input. A walkAmount of 2
		// shifts desiredPosition 0.2 units away from where the AR camera looks, and a negative
		// amount moves toward it.
		walkAmount *= 0.1f;
		Vector3 walkingDir = -GameObject.Find("ARCamera").transform.forward;
		walkingDir *= walkAmount;
		desiredPosition += walkingDir;
	}
	
	public void ChangeProductByIndex(int newProductIndex, bool changeOnlyIndex = false) {
		// While a load is running, the change is refused unless the trial wait in
		// LoadVisualProductByID has set allowIDChange. In that case only the index moves, and the
		// waiting load picks it up.
		if(loadingProductData) {
			if(allowIDChange) {
				changeOnlyIndex = true;
			}
			else {
				Debug.LogWarning("Loading Product data already, returning.");
				return;
			}
		}
		Debug.Log("New Product ID: " + newProductIndex);
		
		desiredPosition = Vector3.zero; 
		
		// In the AR scene, a full change removes the tracked product without restarting scanning,
		// sets the index and re-tracks the same marker, so TrackTarget starts loading the new
		// product. In other scenes the old product is cleared and loading is left to later calls.
		if(Application.loadedLevelName == AppController.arSceneName) {
			if(currentTrackTarget != null) {
				LocalTrackTarget target = currentTrackTarget.GetComponent<LocalTrackTarget>();
				if(target != null) {
					if(!changeOnlyIndex) {
						RemoveTarget(target.gameObject, false);
					}
					currentProductIndex = newProductIndex;
					if(!changeOnlyIndex) {
						currentTrackTarget = null;
						TrackTarget(target);
					}
				}
			}
			// The index is set here as well so it changes even when no marker is tracked.
			currentProductIndex = newProductIndex;
		}
		else {
			if(currentVisualProduct != null) {
				ClearVisualProductFromMemory();
			}
			currentProductIndex = newProductIndex;
		}
	}
	
	public void ChangeNextProduct() {
		// && binds tighter than ||. Index cycling through productList is therefore used either
		// when offline mode is on without a network, or whenever cloud recognition is off;
		// otherwise the method steps through the current marker's product ids. With 3 products and
		// index 2, the next index wraps to 0.
		if(!AppController.IsOnlineAvailable() && AppController.Instance.useOfflineMode || !AppController.Instance.useCloudReco) {
			currentProductIndex++;
			if(currentProductIndex >= productList.Count) {
				currentProductIndex = 0;
			}
			ChangeProductByIndex(currentProductIndex);
		}
		else {
			// The marker path needs at least two ids, and the current product's id must be among
			// them; otherwise nothing changes.
			if(currentMarkersProductIDs.Count > 1) {
				for(int i = 0; i < currentMarkersProductIDs.Count; i++) {
					if(currentMarkersProductIDs[i] == currentVisualProduct.id) {
						if(i == currentMarkersProductIDs.Count-1) {
							ChangeProductByID(currentMarkersProductIDs[0]);
						}
						else {
							ChangeProductByID(currentMarkersProductIDs[i+1]);
						}
						return;
					}
				}
			}
			else {
				Debug.LogWarning("Can't change next product, no markerID's found");
			}
		}
	}
	
	public void ChangePreviousProduct() {
		// Mirrors ChangeNextProduct: index 0 wraps to the last product, and in the marker list the
		// first id wraps to the last. The warning text is shared with the next-product case.
		if(!AppController.IsOnlineAvailable() && AppController.Instance.useOfflineMode || !AppController.Instance.useCloudReco) {
			currentProductIndex--;
			if(currentProductIndex <= -1) {
				currentProductIndex = productList.Count-1;
			}
			ChangeProductByIndex(currentProductIndex);
		}
		else {
			if(currentMarkersProductIDs.Count > 1) {
				for(int i = 0; i < currentMarkersProductIDs.Count; i++) {
					if(currentMarkersProductIDs[i] == currentVisualProduct.id) {
						if(i == 0) {
							ChangeProductByID(currentMarkersProductIDs[currentMarkersProductIDs.Count-1]);
						}
						else {
							ChangeProductByID(currentMarkersProductIDs[i-1]);
						}
						return;
					}
				}
			}
			else {
				Debug.LogWarning("Can't change next product, no markerID's found");
			}
		}
	}
	
	public bool ChangeProductIDByMarker(string markerID, bool changeOnlyIndex = false) {
		// Selects the first product listed for a known marker and keeps the whole list for
		// next/previous stepping. Returns false for an unknown marker and for a marker with no
		// products; the latter also shows a message to the user.
		if(markerProducts.ContainsKey(markerID)) {
			if(markerProducts[markerID].Count > 0) {
				currentMarker = markerID;
				ChangeProductByID(markerProducts[markerID][0], changeOnlyIndex);
				currentMarkersProductIDs = new List<string>(markerProducts[markerID]);
				return true;
			}
			else {
				Debug.LogWarning("No products found on marker!");
				AppController.DisplayNativeMessage("Empty marker!", "This marker seems to contain no products. If this shouldn't happen please contact info@company.example");
			}
		}
		return false;
	}
	
	public bool ChangeProductByID(string newID, bool changeOnlyIndex = false) {
		// Linear search on each product's id. The first match wins, and false means no product has
		// that id.
		for(int i = 0; i < productList.Count; i++) {
			if(productList[i]["id"].ToString() == newID) {
				ChangeProductByIndex(i, changeOnlyIndex);
				return true;
			}
		}
		return false;
	}
	
	public void ChangeProductByCustomerID(string newID, bool changeOnlyIndex = false) {
		// Matches info.customerId against the given value and stops at the first match. Products
		// that lack info or customerId are logged and skipped, and the caller gets no result.
		for(int i = 0; i < productList.Count; i++) {
			if(productList[i].ContainsKey("info")) {
				Dictionary<string, object> info = productList[i]["info"] as Dictionary<string, object>;
				if(info.ContainsKey("customerId")) {
					if(info["customerId"].ToString() == newID) {
						ChangeProductByIndex(i, changeOnlyIndex);
						return;
					}
					Debug.Log(info["customerId"].ToString() + " != " + newID);
				}
				else {
					Debug.LogWarning("Product does not have 'customerId' under 'info'");
				}
			}
			else {
				Debug.LogWarning("Product does not have 'info'");
			}
		}
	}
	
	public string GetCurrentProductID() {
			// An index of -1 (nothing chosen yet) reads the first product; productList must not be
			// empty.
			return productList[Mathf.Max(currentProductIndex, 0)]["id"].ToString();
	}
	
	public string GetIDByIndex(int index) {
		// An out-of-range index gives an empty string instead of throwing.
		if(productList.Count > index && index >= 0) {
			return productList[index]["id"].ToString();
		}
		return string.Empty;
	}
	
	private void LoadInfoFile() {
		// Reads the Resources text asset Info as alternating label and value lines, with empty
		// lines dropped. Each value is stored on AppController by matching its label with
		// Contains, so the first branch whose phrase appears in a line wins. The social keys are
		// then copied to the Twitter and Facebook agent objects, which must exist in the scene.
		string[] splitKey = {"\n"};
		TextAsset infoTextAsset = Resources.Load("Info") as TextAsset;
		string[] splitValue = infoTextAsset.text.Split(splitKey, System.StringSplitOptions.RemoveEmptyEntries);
		for(int i = 0; i < splitValue.Length; i++) {
			if(splitValue[i].Contains("App Name")) {
				AppController.Instance.applicationName = splitValue[i+1];
			}
			else if(splitValue[i].Contains("App Version")) {
				AppController.Instance.applicationVersion = splitValue[i+1];
			}
			else if(splitValue[i].Contains("App Display Name")) {
				AppController.Instance.applicationDisplayName = splitValue[i+1];
			}
			else if(splitValue[i].Contains("Facebook ID")) {
				AppController.Instance.facebookAppID = splitValue[i+1];
			}
			else if(splitValue[i].Contains("Facebook Display Name")) {
				AppController.Instance.facebookDisplayName = splitValue[i+1];
			}
			else if(splitValue[i].Contains("Twitter Consumer")) {
				AppController.Instance.twitterConsumer = splitValue[i+1];
			}
			else if(splitValue[i].Contains("Twitter Secret")) {
				AppController.Instance.twitterSecret = splitValue[i+1];
			}
			else if(splitValue[i].Contains("Flurry ID")) {
				AppController.Instance.flurryID = splitValue[i+1];
			}
			else if(splitValue[i].Contains("Google Analytics ID")) {
				AppController.Instance.googleAnalyticsID = splitValue[i+1];
			}
			else if(splitValue[i].Contains("Loader Color")) {
				// The value is four comma-separated numbers from 0 to 255: "255,128,0,255" becomes
				// (1, 0.502, 0, 1).
				string[] rgba = splitValue[i+1].Split(',');
				AppController.Instance.loaderColor = new Color(float.Parse(rgba[0]) / 255, float.Parse(rgba[1]) / 255, float.Parse(rgba[2]) / 255, float.Parse(rgba[3]) / 255);
			}
		}
		TwitterSNSAgent twitterAgent = GameObject.Find("TwitterSNSAgent").GetComponent<TwitterSNSAgent>();
		twitterAgent.consumerKeyAndroid = AppController.Instance.twitterConsumer;
		twitterAgent.consumerKeyIOS = AppController.Instance.twitterConsumer;
		twitterAgent.consumerSecretAndroid = AppController.Instance.twitterSecret;
		twitterAgent.consumerSecretIOS = AppController.Instance.twitterSecret;
		
		FacebookSNSAgent fbAgent = GameObject.Find("FacebookSNSAgent").GetComponent<FacebookSNSAgent>();
		fbAgent.appIdAndroid = AppController.Instance.facebookAppID;
		fbAgent.appIdIOS = AppController.Instance.facebookAppID;
	}
	
	IEnumerator InitDownloadRoutine() {
		// Only the start scene downloads and parses the config; the viewer scene reuses configDict
		// from that run, because this object survives scene loads.
		if(Application.loadedLevelName == AppController.initialSceneName) {
			LoadInfoFile();
			int retryTimes = 0;
			saveConfig = true; // Loaded from backend or cache?
			ViewController.Instance.SetLoadingTitle(string.Empty, true);
			// Each stage stops the routine with a message on failure, and the order matters.
			// Products need the config's productsURL, web JSON sections are split off before the
			// config is saved, and the layout is loaded before sharing, tutorial, marker and
			// setting values are read from the config.
			yield return StartCoroutine (DownloadConfig ());
			// The config may also come back as 304, meaning the cached copy was used.
			if(NetworkController.Instance.previousStatus != 200 && NetworkController.Instance.previousStatus != 304) { // 200 = OK, 304 = used Cache
				AppController.DisplayNativeMessage("Download Failed!", "Download of an initial file failed. 1");
				yield break;
			}
			
			if (saveConfig) {
				SaveConfig();
			}
			// Parsing is attempted up to three times, once per frame; configDict stays null if
			// every attempt fails.
			while (configDict == null && retryTimes < 3) {
				configDict = ParseJSONToDict(configJSON);
				retryTimes++;
				yield return null;
			}
			SetFeaturesFromConfig();
			
			isConfigLoaded = true;
		}
		
		productURL = string.Empty;
		
		if(configDict != null) {
			if(configDict.ContainsKey("productsURL")) {
				productURL = NetworkController.mediaURL + configDict["productsURL"].ToString();
			}
		}
		else {
			// Without a config, the products URL is the text between the first and second '=' of
			// Application.srcValue: "a=b" gives "b".
			string[] splitSrcValue = Application.srcValue.Split(new char[] { '=' });
			if(splitSrcValue.Length > 1) {
				productURL = splitSrcValue[1];
			}
		}
		
		NetworkController.Instance.SetProductURL(productURL);
		
		ViewController.Instance.SetLoadingTitle(ViewController.Instance.startLoadingProductsText, false);
		yield return StartCoroutine (DownloadProducts());
		// Unlike the config, products must come back with 200; a cached 304 is treated as a
		// failure here.
		if(NetworkController.Instance.previousStatus != 200) { // 200 = OK
		AppController.DisplayNativeMessage("Download Failed!", "Download of an initial file failed. 2");
			yield break;
		}
		
		// SaveProductJSON runs before the new productURL is stored. SaveProduct can therefore
		// compare against the URL from the previous run and write product files only when it
		// changed.
		SaveProductJSON(productsJSON);
		PlayerPrefs.SetString("productURL", productURL);
		if (configDict != null) {
			// Web JSON sections are written to their own files and removed before the config is
			// reserialised and saved, so appConfig.json no longer contains them. SaveConfig(true)
			// also splits the menus into separate files.
			ParseFilesFromConfig();
			configJSON = Json.Serialize (configDict);
			SaveConfig(true);
		}
		
		isProductInfoLoaded = true;
		
		htmlFailed = false;
		if(configDict != null) {
			ViewController.Instance.SetLoadingTitle(ViewController.Instance.startLoadingUIText, false);
			yield return StartCoroutine(LoadHTML());
			if(htmlFailed) {
				AppController.DisplayNativeMessage("Download Failed!", "Download of an initial file failed. 3");
				yield break;
			}
			GetSharingMessages();
			SetTutorialTexts();
			GetMarkerProducts();
			GetAppSettings();
			SetTips();
		}

		if(AppController.Instance.downloadAllProductsOnLaunch && AppController.IsOnlineAvailable()) {
			yield return StartCoroutine(DownloadAllProductData());
		}
		initLoaded = true;
		// The config's action defaults to AR. A web-to-app launch takes over unless the action is
		// an upgrade.
		string configAction = AppController.ACTION_AR;
		if(configDict != null) {
			GetFromConfig("action", ref configAction);
		}
		ViewController.Instance.SetLoadingTitle(ViewController.Instance.startLaunchingAppText, false);
		if(AppController.Instance.LaunchedFromWeb2App() && configAction != AppController.ACTION_UPGRADE) {
			AppController.Instance.ApplyWeb2AppLaunch();
		}
		else {
			AppController.Instance.RunConfigAction(configAction);
		}
	}
	
	private void ParseFilesFromConfig() {
		// For each name listed under webJsonFiles that is also a top-level config key, the section
		// (object or array) is written to layout/data/<name>.json and removed from configDict.
		// Names without a matching key are ignored.
		if(configDict != null) {
			if(configDict.ContainsKey("webJsonFiles")) {
				IList webJsonFiles = configDict["webJsonFiles"] as IList;
				for(int i = 0; i < webJsonFiles.Count; i++) {
					if(configDict.ContainsKey(webJsonFiles[i].ToString())) {
						Dictionary<string, object> tempDict;
						tempDict = configDict[webJsonFiles[i].ToString()] as Dictionary<string, object>;
						string JSONString = string.Empty;
						if(tempDict != null) {
							JSONString = Json.Serialize(tempDict);
						}
						else {
							IList tempList = configDict[webJsonFiles[i].ToString()] as IList;
							JSONString = Json.Serialize(tempList);
						}
						SaveToDocuments(JSONString, webJsonFiles[i].ToString() + ".json", "layout/data");
						configDict.Remove(webJsonFiles[i].ToString());
					}
				}
			}
		}
	}
	
	IEnumerator DownloadAllProductData() {
		// Preloads every product into the cache, one after another, from the start scene. Each
		// product is initialised and loaded with the normal loaders; with no marker tracked, they
		// save bytes to disk without building meshes or textures. The loop waits until the product
		// is fully loaded or an error is set, then clears it so memory does not grow across
		// products.
		for(int i = 0; i < productList.Count; i++) {
			ViewController.Instance.SetAllProductsDownloadProgress(i, productList.Count);
			currentProductIndex = i;
			InitialiseVisualProduct();
			yield return StartCoroutine(LoadVisualData(false));
			while(!currentVisualProduct.isFullyLoaded && downloadError == string.Empty) {
				yield return new WaitForEndOfFrame();
			}
			ClearVisualProductFromMemory();
		}
	}
	
	public bool SetTrialID(string newID) {
		// correctTrialID is what a trial-delayed LoadVisualProductByID waits for; an unknown id
		// leaves it false.
		if(ChangeProductByID(newID)) {
			correctTrialID = true;
			return true;
		}
		else {
			correctTrialID = false;
			return false;
		}
	}
	
	private void LoadPreviousProducts() {
		// Adds every product file saved under layout/data/products to productList. In offline mode
		// without a network, only products whose info.name is recorded as cached are kept, and
		// entries without info or name are skipped.
		string productsPath = Application.persistentDataPath + "/layout/data/products/";
		if(Directory.Exists(productsPath)) {
			string[] productsArray = Directory.GetFiles(productsPath);
			for(int i = 0; i < productsArray.Length; i++) {
				var tempProd = Json.Deserialize(File.ReadAllText(productsArray[i])) as Dictionary<string, object>;
				if(AppController.Instance.useOfflineMode && !AppController.IsOnlineAvailable()) {
					if(tempProd.ContainsKey("info")) {
						Dictionary<string, object> tempDict = tempProd["info"] as Dictionary<string, object>;
						if(tempDict.ContainsKey("name")) {
							if(CacheController.Instance.ProductIsCachedByName(tempDict["name"].ToString())) {
							}
							else {
								continue;
							}
						}
						else {
							continue;
						}
					}
					else {
						continue;
					}
				}
				productList.Add(tempProd);
			}
			currentVisualProduct = new VisualProduct();
		}
		else {
			Debug.LogWarning("Can't find the folder for cached products: " + productsPath);
		}
	}
	
	private void SetFeaturesFromConfig() {
		// Each feature flag is read from the features section, defaulting to "false" when missing,
		// then parsed with bool.Parse, which accepts true or false in any letter case.
		string tempString = string.Empty;
		GetFromConfig("features.useProductMovement", ref tempString, "false");
		AppController.Instance.useProductMovement = bool.Parse(tempString);
		GetFromConfig("features.useProductRotation", ref tempString, "false");
		AppController.Instance.useProductRotation = bool.Parse(tempString);
		GetFromConfig("features.useProductScaling", ref tempString, "false");
		AppController.Instance.useProductScaling = bool.Parse(tempString);
		GetFromConfig("features.useDynamicMarker", ref tempString, "false");
		AppController.Instance.useDynamicMarker = bool.Parse(tempString);
		GetFromConfig("features.useDimensionsOverlay", ref tempString, "false");
		AppController.Instance.useDimensionsOverlay = bool.Parse(tempString);
		GetFromConfig("features.useVirtualWalking", ref tempString, "false");
		AppController.Instance.useVirtualWalking = bool.Parse(tempString);
		GetFromConfig("features.useOfflineMode", ref tempString, "false");
		AppController.Instance.useOfflineMode = bool.Parse(tempString);
		GetFromConfig("features.useCloudReco", ref tempString, "false");
		AppController.Instance.useCloudReco = bool.Parse(tempString);
		GetFromConfig("features.useProductArrows", ref tempString, "false");
		AppController.Instance.useProductArrows = bool.Parse(tempString);
		GetFromConfig("features.hasProductMenu", ref tempString, "false");
		AppController.Instance.hasProductMenu = bool.Parse(tempString);
		GetFromConfig("features.useForcedTutorial", ref tempString, "false");
		AppController.Instance.useForcedTutorial = bool.Parse(tempString);
		GetFromConfig("features.useProductSheet", ref tempString, "false");
		AppController.Instance.useProductSheet = bool.Parse(tempString);
		GetFromConfig("features.hasStartScreen", ref tempString, "false");
		AppController.Instance.hasStartScreen = bool.Parse(tempString);
		GetFromConfig("features.useBuyNowButton", ref tempString, "false");
		AppController.Instance.useBuyNowButton = bool.Parse(tempString);
		GetFromConfig("features.useBrandLogo", ref tempString, "false");
		AppController.Instance.useBrandLogo = bool.Parse(tempString);
		GetFromConfig("features.usePositionalHelperBox", ref tempString, "false");
		AppController.Instance.usePositionalHelperBox = bool.Parse(tempString);
		GetFromConfig("features.downloadAllProductsOnLaunch", ref tempString, "false");
		AppController.Instance.downloadAllProductsOnLaunch = bool.Parse(tempString);
		GetFromConfig("features.useDownloadingLabels", ref tempString, "false");
		AppController.Instance.useDownloadingLabels = bool.Parse(tempString);
		GetFromConfig("features.useProductMiniMode", ref tempString, "false");
		AppController.Instance.useProductMiniMode = bool.Parse(tempString);
		GetFromConfig("features.useIncrementalTextures", ref tempString, "false");
		AppController.Instance.useIncrementalTextures = bool.Parse(tempString);
		GetFromConfig("features.hideBrowseButton", ref tempString, "false");
		AppController.Instance.hideBrowseButton = bool.Parse(tempString);
		GetFromConfig("features.useSlidingLoadingScreen", ref tempString, "false");
		AppController.Instance.useSlidingLoadingScreen = bool.Parse(tempString);
		
		// Loading labels default to a single space when absent, not to an empty string.
		GetFromConfig("startLoadingLabels.loadingProducts", ref ViewController.Instance.startLoadingProductsText, " ");
		GetFromConfig("startLoadingLabels.loadingUI", ref ViewController.Instance.startLoadingUIText, " ");
		GetFromConfig("startLoadingLabels.launchingApp", ref ViewController.Instance.startLaunchingAppText, " ");
		GetFromConfig("startLoadingLabels.transitionLoading", ref ViewController.Instance.transitionLoadingText, " ");
		
		// The offline-mode result is stored in PlayerPrefs so Init can apply it on the next
		// launch, before any config is downloaded.
		if(AppController.Instance.useOfflineMode) {
			PlayerPrefs.SetInt("UseOfflineMode", 1);
		}
		else {
			PlayerPrefs.SetInt("UseOfflineMode", 0);
		}
		
		
	}
	
	private void SaveMarkerJson(Dictionary<string, object> markerConfig) {
		// Writes one marker's config entry to layout/data/markers, in a file named after its
		// marker id.
		string JSONString = Json.Serialize(markerConfig);
		SaveToDocuments(JSONString, markerConfig["marker"].ToString() + ".json", "layout/data/markers/");	
	}
	
	private void GetMarkerProducts() {
		// Each entry under markers names one marker (also written to its own file) or a list of
		// markers, and one product or a list of products. Every named marker maps to its own copy
		// of the product id list: {markers:[a,b], products:[{id:1},{id:2}]} gives a→[1,2] and
		// b→[1,2]. A marker id already mapped by an earlier entry keeps its first list.
		if(configDict != null) {
			if(configDict.ContainsKey("markers")) {
				IList markerList = configDict["markers"] as IList;
				List<string> markerIDs = new List<string>();
				List<string> markerProductIDs = new List<string>();
				
				// Looping a list of all markers
				foreach(Dictionary<string, object> marker in markerList) {
					if(marker.ContainsKey("marker")) {
						SaveMarkerJson(marker);
						markerIDs.Add(marker["marker"].ToString());
					}
					else if(marker.ContainsKey("markers")) {
						IList idMarkers = marker["markers"] as IList;
						for(int i = 0; i < idMarkers.Count; i++) {
							markerIDs.Add(idMarkers[i].ToString());
						}
					}
					// Adding productID to list
					if(marker.ContainsKey("product")) {
						Dictionary<string, object> product = marker["product"] as Dictionary<string, object>;
						if(product.ContainsKey("id")) {
							markerProductIDs.Add(product["id"].ToString());
						}
					}
					else if(marker.ContainsKey("products")) {
						IList products = marker["products"] as IList;
						for(int i = 0; i < products.Count; i++) {
							Dictionary<string, object> product = products[i] as Dictionary<string, object>;
							if(product.ContainsKey("id")) {
								markerProductIDs.Add(product["id"].ToString());
							}
						}
					}
					
					// Adding list to products dictionary
					foreach(string markerID in markerIDs) {
						if(!markerProducts.ContainsKey(markerID)) {
							markerProducts.Add(markerID, new List<string>(markerProductIDs));
						}
					}
					// Both temporary lists are cleared after each entry so ids do not carry over
					// into the next one.
					markerProductIDs.Clear();
					markerIDs.Clear();
				}
			}
		}
	}
	
	
	
	private bool GetFromConfig(string path, ref string target, string defaultTo) {
		// On a miss the target is overwritten with defaultTo; the two-argument overload leaves the
		// target as it was.
		if(GetFromConfig(path, ref target)) {
			return true;
		}
		else {
			target = defaultTo;
			return false;
		}
	}
	
	private bool GetFromConfig(string path, ref string target) {
		// Walks a dot path through nested dictionaries: "features.useCloudReco" looks up features,
		// then useCloudReco inside it, and stores the final value's ToString in target. Each level
		// is copied before descending, so configDict is never altered. On a missing key the target
		// keeps its value, which is why callers preload it with a default.
		string[] pathArray = path.Split(new char[] {'.'});
		if(configDict != null) {
			Dictionary<string, object> tempDict = new Dictionary<string, object>(configDict);
			for(int i = 0; i < pathArray.Length; i++) {
				if(tempDict.ContainsKey(pathArray[i])) {
					if(i < pathArray.Length-1) {
						tempDict = new Dictionary<string, object>(tempDict[pathArray[i]] as Dictionary<string, object>);
					}
					else {
						target = tempDict[pathArray[i]].ToString();
						return true;
					}
				}
				else {
					Debug.Log("Not found from config: " + path);
					return false;
				}
			}
		}
		Debug.Log("Failed to get from config: " + path);
		return false;
	}
	
	public bool GetFromProductData(string path, ref string target) {
		// Same dot-path walk as GetFromConfig, over the current product; currentProductIndex must
		// be a valid index.
		string[] pathArray = path.Split(new char[] {'.'});
		if(productList[currentProductIndex] != null) {
			Dictionary<string, object> tempDict = new Dictionary<string, object>(productList[currentProductIndex]);
			for(int i = 0; i < pathArray.Length; i++) {
				if(tempDict.ContainsKey(pathArray[i])) {
					if(i < pathArray.Length-1) {
						tempDict = new Dictionary<string, object>(tempDict[pathArray[i]] as Dictionary<string, object>);
					}
					else {
						target = tempDict[pathArray[i]].ToString();
						return true;
					}
				}
				else {
					Debug.Log("Not found from product data: " + path);
					return false;
				}
			}
		}
		Debug.Log("Not found from product data: " + path);
		return false;
	}
	
	public void SpinProduct(float delta) {
		// Started by name so StopSpinProduct can stop it by name. Calling this while a spin is
		// running starts a second routine, and both then read and decay the same spinDelta.
		spinDelta = delta;
		StartCoroutine("SpinProductRoutine");
	}
	
	public void StopSpinProduct() {
		StopCoroutine("SpinProductRoutine");
	}
	
	IEnumerator SpinProductRoutine() {
		// Each frame adds up to 5 degrees of Y rotation and multiplies spinDelta by a factor that
		// starts at 1 and falls by a third of the frame time. Delta 10 adds 5 degrees and stays 10
		// on the first frame; at 30 fps the factor then runs about 0.99, 0.98 and so on, so the
		// decay speeds up until the delta's size reaches 0.1. The clamps keep spinDelta from
		// changing sign.
		float timeSpent = 1.0f;
		while(Mathf.Abs(spinDelta) > 0.1f) {
			currentAssetRotation += new Vector3(0.0f, Mathf.Min(spinDelta, 5f), 0.0f);
			if(spinDelta > 0.0f) {
				spinDelta = Mathf.Clamp(spinDelta * timeSpent, 0.0f, spinDelta);
			}
			else {
				spinDelta = Mathf.Clamp(spinDelta * timeSpent, spinDelta, 0.0f);
			}
			timeSpent = Mathf.Max(timeSpent - Time.deltaTime/3, 0.0f);
			Debug.Log("Spinspeed: " + spinDelta);
			yield return new WaitForEndOfFrame();
		}
	}
	
	private void GetAppSettings() {
		// A missing key keeps the preloaded "true". The value is matched by substring, with true,
		// yes and on checked before false, no and off; a value matching none of them leaves
		// AppController.appExtendedTracking unchanged. The find-marker text is stored in upper
		// case.
		string tempString = "true";
		GetFromConfig("extendedTracking", ref tempString);
		if(tempString.Contains("true") || tempString.Contains("yes") || tempString.Contains("on")) {
			AppController.appExtendedTracking = true;
		}
		else if(tempString.Contains("false") || tempString.Contains("no") || tempString.Contains("off")) {
			AppController.appExtendedTracking = false;
		}
		GetFromConfig("arHelpURL", ref AppController.arHelpURL);
		GetFromConfig("findMarkerText", ref ViewController.Instance.findMarkerText);
		ViewController.Instance.findMarkerText = ViewController.Instance.findMarkerText.ToUpper();
	}
	
	public void GetSharingMessages() {
		// The default message fills the Twitter, Facebook and email messages when the config has
		// no specific one. The email address, title and sharing link keep their previous values
		// when absent.
		string tempString = string.Empty;
		GetFromConfig("socialMedia.defaultMessage", ref tempString);
		GetFromConfig("socialMedia.twitterMessage", ref SharingController.Instance.twitterMessage, tempString);
		GetFromConfig("socialMedia.facebookMessage", ref SharingController.Instance.facebookMessage, tempString);
		GetFromConfig("socialMedia.emailMessage", ref SharingController.Instance.emailMessage, tempString);
		GetFromConfig("socialMedia.emailAddress", ref SharingController.Instance.emailAddress);
		GetFromConfig("socialMedia.emailTitle", ref SharingController.Instance.emailTitle);
		GetFromConfig("socialMedia.sharingURL", ref SharingController.Instance.sharingURL);
	}
	
	private void ParseWebConfigFromConfig() {
		// Writes the webConfig section to layout/data/webConfig.json and removes it from
		// configDict.
		if(configDict != null) {
			if(configDict.ContainsKey("webConfig")) {
				Dictionary<string, object> tempDict;
				tempDict = configDict["webConfig"] as Dictionary<string, object>;
				
				string JSONString = Json.Serialize(tempDict);
				SaveToDocuments(JSONString, "webConfig.json", "layout/data");
				
				configDict.Remove("webConfig");
			}
		}
	}
	
	private void SetTips() {
		// Appends to the existing tips list, so each run adds the config's tips again.
		if(configDict != null) {
			if(configDict.ContainsKey("tips")) { 
				IList tipsArray = configDict["tips"] as IList;
				for(int i = 0; i < tipsArray.Count; i++) {
					ViewController.Instance.tips.Add(tipsArray[i].ToString());
				}
			}
		}
	}

	private void SetTutorialTexts() {
		// Missing keys leave the ViewController defaults in place.
		GetFromConfig("tutorialText1", ref ViewController.tutorialText1);
		GetFromConfig("tutorialText2", ref ViewController.tutorialText2);
		GetFromConfig("tutorialText3", ref ViewController.tutorialText3);
		GetFromConfig("tutorialText4", ref ViewController.tutorialText4);
		GetFromConfig("tutorialStartLabel", ref ViewController.tutorialStartLabel);
		GetFromConfig("tutorialEndLabel", ref ViewController.tutorialEndLabel);
		GetFromConfig("tutorialStartSubLabel", ref ViewController.tutorialStartSubLabel);
		GetFromConfig("tutorialEndSubLabel", ref ViewController.tutorialEndSubLabel);
	}
	
	public static Dictionary<string, object> ParseJSONToDict(string JSONString) {
		// Returns null when the text is not a JSON object. Only OverflowException is caught and
		// logged here.
		try {
			return Json.Deserialize(JSONString) as Dictionary<string, object>;
		}
		catch(System.OverflowException ov) {
			Debug.Log("Can't parse JsonString. " + ov);
		}
		return null;
	}
	
	private void SaveProductJSON(string JSONString) {
		// Accepts either a JSON array of products or a single product object, and rebuilds
		// productList from it. A fresh VisualProduct is created afterwards so no state from
		// earlier products carries over.
		IList tempList = Json.Deserialize(JSONString) as IList;
		int amountOfProducts = 0;
		productList.Clear();
		if(tempList != null) {
			foreach(Dictionary<string, object> productObj in tempList) {
				SaveProduct(productObj);
				amountOfProducts++;
			}
		}
		else {
			SaveProduct(Json.Deserialize(JSONString) as Dictionary<string, object>);
			amountOfProducts++;
		}
		currentVisualProduct = new VisualProduct();
		Debug.Log("Saved " + amountOfProducts + " product jsons.");
	}
	
	private void SaveProduct(Dictionary<string, object> productObj) {
		// In offline mode without a network, a product is kept only if its info.name is recorded
		// in the cache.
		if(productObj != null) {
			if(AppController.Instance.useOfflineMode && !AppController.IsOnlineAvailable()) {
				if(productObj.ContainsKey("info")) {
					Dictionary<string, object> tempDict = productObj["info"] as Dictionary<string, object>;
					if(tempDict.ContainsKey("name")) {
						if(CacheController.Instance.ProductIsCachedByName(tempDict["name"].ToString())) {
						}
						else {
							return;
						}
					}
					else {
						return;
					}
				}
				else {
					return;
				}
			}
			// Each kept product gets info.name copied to a top-level name key, which the cache and
			// analytics calls read. Its brand image path is prefixed with mediaURL in place.
			productList.Add(productObj);
			if(productObj.ContainsKey("info")) {
				Dictionary<string, object> infos = productObj["info"] as Dictionary<string, object>;
				if(infos.ContainsKey("name")) {
					productObj["name"] = infos["name"].ToString();
				}
				if(infos.ContainsKey("images")) {
					Dictionary<string, object> imgsDict = infos["images"] as Dictionary<string, object>;
					if(imgsDict.ContainsKey("brand")) {
						imgsDict["brand"] = NetworkController.mediaURL + imgsDict["brand"].ToString();
					}
				}
			}
			// The object is written to layout/data/products/<id>.json only when productURL differs
			// from the one stored by the previous run.
			if(PlayerPrefs.GetString("productURL") != productURL) {
				string JSONString = Json.Serialize(productObj);
				string tempID = productObj["id"].ToString();
				SaveToDocuments(JSONString, tempID + ".json", "layout/data/products/");
			}
		}
		else {
			Debug.LogWarning("Productobj is null");
		}
	}
	
	IEnumerator LoadHTML() {		
		// Requires configDict to contain layoutURL; that path is appended to mediaURL before
		// NetworkController loads the layout.
		string layoutURL = NetworkController.mediaURL;
		layoutURL += configDict["layoutURL"].ToString();
		NetworkController.Instance.SetHTMLLayoutURL(layoutURL);
		yield return StartCoroutine(NetworkController.Instance.LoadHTML());
	}
	
	IEnumerator DownloadConfig() {
		// Waits for NetworkController's download to finish and only then copies its
		// previousDownload.
		yield return StartCoroutine(NetworkController.Instance.DownloadConfig());
		
		configJSON = NetworkController.Instance.previousDownload;
	}

	IEnumerator DownloadProducts() {
		yield return StartCoroutine(NetworkController.Instance.DownloadProducts());
		productsJSON = NetworkController.Instance.previousDownload;
	}
	
	void SaveConfig(bool splitToMenus = false) {
		// With splitToMenus, each entry under menu is written to layout/data/menus/<name>.json, so
		// every entry needs a name. The raw configJSON is then written as appConfig.json when it
		// is not empty.
		if(splitToMenus) {
			int amountOfMenus = 0;
			if (configDict.ContainsKey("menu")) {
				IList configMenu = configDict["menu"] as IList;
				foreach (Dictionary<string, object> menu in configMenu) {
					string tempJsonString = Json.Serialize(menu);
					string tempName = menu["name"].ToString();
					SaveToDocuments(tempJsonString, tempName + ".json", "layout/data/menus/");
					amountOfMenus++;
				}
				Debug.Log("Saved " + amountOfMenus + " menu jsons."); 
			}
		}
		if(configJSON.Length != 0) {
			SaveToDocuments(configJSON, "appConfig.json", "layout/data/");
		}
		else {
			Debug.LogWarning("Downloaded config is empty!");
		}
	}
	
	void SaveToDocuments(string savedData, string fileName, string directory = "") {
		// Normalises the directory to start and end with a slash and creates it under
		// persistentDataPath: "layout/data" becomes "/layout/data/", and the file goes to
		// persistentDataPath/layout/data/<fileName>.
		if(directory.Length > 0) {
			if(!directory[directory.Length-1].Equals('/')) {
				directory += '/';
			}
			if(!directory[0].Equals('/')) {
				directory = directory.Insert(0, "/");
			}
			if(!System.IO.Directory.Exists(Application.persistentDataPath + directory)) {
				System.IO.Directory.CreateDirectory((Application.persistentDataPath + directory));
			}
			fileName = directory + fileName;
		}
		string path = Application.persistentDataPath + fileName;
		// The final path is compared with the data folder before writing. A name built from
		// downloaded data, such as a product id "../x" that resolves outside it, is skipped with a
		// warning. An existing file at the path is overwritten.
		if(!IsInsideFolder(Application.persistentDataPath, path)) {
			Debug.LogWarning("Not saving file outside of the data folder: " + fileName);
			return;
		}
		StreamWriter sw = File.CreateText(path);
		sw.Write(savedData);
		sw.Close();
	}
	
	private static bool IsInsideFolder(string baseFolder, string path) {
		// Both paths are made absolute, which resolves ".." segments. The base gets a trailing
		// slash so a sibling folder whose name merely starts with the same text does not count as
		// inside. The comparison is ordinal, so it is case-sensitive.
		string root = Path.GetFullPath(baseFolder + "/");
		return Path.GetFullPath(path).StartsWith(root, System.StringComparison.Ordinal);
	}
	
	bool isFileSaved(string fileName) {
		// The file name is taken relative to persistentDataPath.
		if(File.Exists(Application.persistentDataPath + "/" + fileName)) {
			return true;
		}
		else {
			return false;
		}
	}
	
	int GetProductIndexByID(string id) {
		// Returns 0 when no product matches, the same value as a match on the first product.
		for(int i = 0; i < productList.Count; i++) {
			if(productList[i]["id"].ToString() == id) {
				return i;
			}
		}
		return 0;
	}
	
	
	
	void InitialiseVisualProduct() {
			// Shadow and light flags are set first because SetVisualProductAmountsAndURLs
			// allocates the light texture arrays only when hasLights is true.
			SetVisualProductShadowAndLights();
			SetVisualProductAmountsAndURLs();
			GetDimensions();
			GetProductSpecificSettings();
	}
	
	void GetProductSpecificSettings() {
		string tempString = string.Empty;
		// Vertical movement is enabled only for the text "true", in any letter case. A missing key
		// turns it off on both the product and AppController.
		GetFromProductData("ar.useVerticalMovement", ref tempString);
		if(tempString.ToLower() == "true") {
			currentVisualProduct.useVerticalMovement = true;
			AppController.Instance.SetVerticalMovement(true);
		}
		else {
			currentVisualProduct.useVerticalMovement = false;
			AppController.Instance.SetVerticalMovement(false);
		}
		
		// BUY NOW AND BRAND URL
		GetBuyNowAndBrand();
		GetBackendTransform();
		GetScale();
	}
	
	void GetBackendTransform() {
		string x = "0";
		string y = "0";
		string z = "0";
		
		// Checks if any locational stuff should be added specifically to this model
		GetFromProductData("ar.positionOffset.x", ref x);
		GetFromProductData("ar.positionOffset.y", ref y);
		GetFromProductData("ar.positionOffset.z", ref z);
		if (!x.Equals("0") || !y.Equals("0") || !z.Equals("0")) {
			backendAssetPosition = new Vector3(StringToFloat(x), StringToFloat(y), StringToFloat(z));
		}
		
		// Checks if any rotational stuff should be added specifically to this model
		x = "0";
		y = "0";
		z = "0";
		GetFromProductData("ar.rotationOffset.x", ref x);
		GetFromProductData("ar.rotationOffset.y", ref y);
		GetFromProductData("ar.rotationOffset.z", ref z);
		if (!x.Equals("0") || !y.Equals("0") || !z.Equals("0")) {
			backendAssetRotation = new Vector3(StringToFloat(x), StringToFloat(y), StringToFloat(z));
		}
	}
	
	private static float StringToFloat(string number) {
		// Unparsable text yields 0. Parsing follows the current culture's number format.
		float returnValue = 0;
		float.TryParse(number, out returnValue);
		return returnValue;
	}
	
	
	void GetBuyNowAndBrand() {
		// The buy-now link is info.buyNowURL, or info.productURL when that is empty or missing,
		// and buyNowIsProductURL tells the view which one it got. Links of three characters or
		// fewer count as absent and hide the button.
		if(AppController.Instance.useBuyNowButton) {
			string buyNow = string.Empty;
			GetFromProductData("info.buyNowURL", ref buyNow);
			ViewController.Instance.buyNowIsProductURL = false;
			if(buyNow == string.Empty) {
				GetFromProductData("info.productURL", ref buyNow);
				ViewController.Instance.buyNowIsProductURL = true;
			}
			if(buyNow.Length > 3) {
				AppController.Instance.showBuyNow = true;
				currentVisualProduct.baseBuyNowURL = buyNow;
				AppController.Instance.buyNowURL = buyNow;
			}
			else {
				AppController.Instance.showBuyNow = false;
				AppController.Instance.buyNowURL = string.Empty;
			}
		}
		else {
			AppController.Instance.showBuyNow = false;
		}
		if(AppController.Instance.useBrandLogo) {
			// The brand texture is reloaded only when info.images.brand differs from the previous
			// product's. A missing key keeps the previous URL, and with it the current logo.
			string previousBrand = previousBrandURL;
			string brandURL = previousBrand;
			GetFromProductData("info.images.brand", ref brandURL);
			if(brandURL != previousBrand) {
				StartCoroutine(LoadBrandTexture(brandURL));
				previousBrandURL = brandURL;
			}
		}
	}
	
	IEnumerator LoadBrandTexture(string url) {
		// The old logo is destroyed before the download starts. The 2x2 size is a placeholder that
		// LoadImageIntoTexture replaces with the image's own size, and a new texture is made only
		// when bytes arrive.
		if(brandLogo != null) {
			DestroyImmediate(brandLogo);
		}
		WWW brandWWW = new WWW(url);
		yield return brandWWW;
		if(brandWWW.bytes.Length > 0) {
			brandLogo = new Texture2D(2, 2);
			brandWWW.LoadImageIntoTexture(brandLogo);
		}
		brandWWW.Dispose();
	}
	
	void GetScale() {
		// ar.scale is preloaded with the current base scale, so a missing key keeps it, and an
		// empty or single-space value also keeps it. Other text goes through float.TryParse, which
		// leaves 0 when it fails; "1.5" gives a base scale of 1.5. showScale is on only for the
		// exact text "true".
		string tempProdScale = currentBaseScale.ToString();
		GetFromProductData("ar.scale", ref tempProdScale);
		float defaultScale = currentBaseScale; // Value from backend, named Base because it doesn't get nulled at new products at backend.
		string tempBool = "false";
		GetFromProductData("ar.showScale", ref tempBool);
		if(tempBool == "true") {
			currentVisualProduct.showScale = true;
		}
		else {
			currentVisualProduct.showScale = false;
		}
		if(tempProdScale == string.Empty || tempProdScale == " ") {
			defaultScale = currentBaseScale;
		}
		else {
			float.TryParse(tempProdScale, out defaultScale);
		}
		currentBaseScale = defaultScale;
	}
	
	void GetDimensions() {
		// Each dimension is reset to empty first because GetFromProductData leaves the target
		// unchanged on a miss. An empty value later makes the overlay skip that line.
		currentVisualProduct.height = string.Empty;
		currentVisualProduct.width = string.Empty;
		currentVisualProduct.depth = string.Empty;
		GetFromProductData("info.height", ref currentVisualProduct.height);
		GetFromProductData("info.width", ref currentVisualProduct.width);
		GetFromProductData("info.depth", ref currentVisualProduct.depth);
	}
	
	void SetVisualProductShadowAndLights() {
		
		// Needs the current product to have an ar object. Flags are cleared first so values from
		// the previous product do not remain. A shadow needs both the contact shadow model and
		// texture URLs. Mode two_state with a second shadow texture enables lights, and mode
		// occlusion makes CreateModel use the shadow mesh as an occluder.
		Dictionary<string, object> ar = new Dictionary<string, object> ();
		if(productList.Count > currentProductIndex) {
			ar = productList[currentProductIndex]["ar"] as Dictionary<string, object>;
			currentVisualProduct.hasShadow = false;
			currentVisualProduct.hasLights = false;
			currentVisualProduct.hasOcclusion = false;
			if(ar.ContainsKey("contactShadowModelURL") && ar.ContainsKey("contactShadowTextureURL")) {
				currentVisualProduct.hasShadow = true;
				
				currentVisualProduct.shadowPlaneURL = NetworkController.mediaURL + ar["contactShadowModelURL"].ToString();
				currentVisualProduct.shadowPlaneTextureURL = NetworkController.mediaURL + ar["contactShadowTextureURL"].ToString();
				
			}
			if(ar.ContainsKey("mode")) {
				if(ar["mode"].ToString().ToLower() == "two_state" && ar.ContainsKey("contactShadowTextureURL2")) {
					currentVisualProduct.hasLights = true;
					currentVisualProduct.shadowPlaneTextureLightsURL = NetworkController.mediaURL + ar["contactShadowTextureURL2"].ToString();
				}
				else {
					currentVisualProduct.hasLights = false;
				}
				if(ar["mode"].ToString().ToLower() == "occlusion") {
					currentVisualProduct.hasOcclusion = true;
				}
				else {
					currentVisualProduct.hasOcclusion = false;
				}
			}
			// If the new product has no lights, lightsOn is switched off so the loaders pick the
			// normal shadow and diffuse textures.
			if(AppController.Instance.lightsOn && !currentVisualProduct.hasLights) {
				AppController.Instance.lightsOn = false;
			}
		}
	}
	
	void SetVisualProductAmountsAndURLs() {
		// Reads ar.models into per-mesh arrays and, for every material of each model, records
		// texture entries, live-material parameters, buy-now links and swatches. URLs in the JSON
		// are relative and get mediaURL prepended. A model without productMaterials stops the
		// whole method, leaving later meshes and swatchAmount unset.
		Dictionary<string, object> ar = new Dictionary<string, object> ();
		if(productList.Count > currentProductIndex) {
			ar = productList[currentProductIndex]["ar"] as Dictionary<string, object>;
			IList models = ar["models"] as IList;
			currentVisualProduct.meshAmount = models.Count;
			currentVisualProduct.id = productList[currentProductIndex]["id"].ToString();
			currentVisualProduct.mesh = new Mesh[models.Count];
			currentVisualProduct.meshURL = new string[models.Count];
			currentVisualProduct.textureAmount = new int[models.Count];
			currentVisualProduct.instancedRenderers = new MeshRenderer[models.Count];
			currentVisualProduct.showSwatches = false;
			int previousSwatchMeshIndex = -1; // Using this to check if the mesh is changed for swatch
			
			for(int j = 0; j < models.Count; j++) {
				Dictionary<string, object> currentModel = models[j] as Dictionary<string, object>;
				IList productMaterials = null;
				
				
				if(currentModel.ContainsKey("modelURL")) {
					currentVisualProduct.meshURL[j] = NetworkController.mediaURL + currentModel["modelURL"].ToString();
					
				}
				if(currentModel.ContainsKey("productMaterials")) {
					productMaterials = currentModel["productMaterials"] as IList;
				}
				else {
					Debug.LogWarning("Could not find product materials in the product json.!");
					return;
				}
				currentVisualProduct.textureAmount[j] = productMaterials.Count;
				currentVisualProduct.texture[j] = new Texture2D[productMaterials.Count];
				currentVisualProduct.textureSpecular[j] = new Texture2D[productMaterials.Count];
				currentVisualProduct.materialBuyNowURL[j] = new string[productMaterials.Count];
				if(currentVisualProduct.hasLights) {
					currentVisualProduct.textureLights[j] = new Texture2D[productMaterials.Count];
					currentVisualProduct.textureSpecularLights[j] = new Texture2D[productMaterials.Count];
				}
				currentVisualProduct.textureRealtimeInfo[j] = new LiveTextureInfo[productMaterials.Count];
				currentVisualProduct.videoTextures[j] = new VideoTextureInfo[productMaterials.Count];
				currentVisualProduct.textureType[j] = new string[productMaterials.Count];
				
				for(int i = 0; i < productMaterials.Count; i++) {
					
					Dictionary<string, object> currentMaterial = productMaterials[i] as Dictionary<string, object>;
					if(currentMaterial.ContainsKey("mode")) {
						// Live materials list specular, diffuse and normal map URLs separately. An
						// empty or single-space URL is stored as empty, so the slot is known but
						// nothing is downloaded for it.
						if(currentMaterial["mode"].ToString() == "livematerial") {
							Debug.Log("Setting up the live material...");
							LiveTextureInfo liveMaterial = new LiveTextureInfo();
							currentVisualProduct.textureType[j][i] = "LIVEMATERIAL";
							Dictionary<string, object> liveMatDict = currentMaterial["livematerial"] as Dictionary<string, object>;
							if(liveMatDict.ContainsKey("specularMapURL")) {
								TextureInfo textureInfo = new TextureInfo();
								if(liveMatDict["specularMapURL"].ToString() != string.Empty && liveMatDict["specularMapURL"].ToString() != " ") {
									textureInfo.URL = NetworkController.mediaURL + liveMatDict["specularMapURL"].ToString();
								}
								else {
									textureInfo.URL = string.Empty;
								}
								textureInfo.meshIndex = j;
								textureInfo.textureIndex = i;
								currentVisualProduct.specularTextures.Add(textureInfo);
								Debug.Log("Added a specular texture: " + textureInfo.URL);
							}
							if(liveMatDict.ContainsKey("diffuseMapURL")) {
								TextureInfo textureInfo = new TextureInfo();
								if(liveMatDict["diffuseMapURL"].ToString() != string.Empty && liveMatDict["diffuseMapURL"].ToString() != " ") {
									textureInfo.URL = NetworkController.mediaURL + liveMatDict["diffuseMapURL"].ToString();
								}
								else {
									textureInfo.URL = string.Empty;
								}
								textureInfo.meshIndex = j;
								textureInfo.textureIndex = i;
								currentVisualProduct.diffuseTextures.Add(textureInfo);
								Debug.Log("Added a diffuse texture: " + textureInfo.URL);
							}
							if(liveMatDict.ContainsKey("specularIntensity") && liveMatDict["specularIntensity"].ToString() != string.Empty) {
								liveMaterial.specIntensity = float.Parse(liveMatDict["specularIntensity"].ToString());
								Debug.Log("Added a specularIntensity: " + liveMaterial.specIntensity);
							}
							if(liveMatDict.ContainsKey("specularSharpness") && liveMatDict["specularSharpness"].ToString() != string.Empty) {
								// specularSharpness is a 0–1 value mapped onto the range 2–8: 0.5
								// gives 5.
								liveMaterial.specSharpness = Mathf.Lerp(2f, 8f, float.Parse(liveMatDict["specularSharpness"].ToString()));
								Debug.Log("Added a specularSharpness: " + liveMaterial.specSharpness);
							}
							if(liveMatDict.ContainsKey("fresnelStrength") && liveMatDict["fresnelStrength"].ToString() != string.Empty) {
								liveMaterial.fresnelStrength = float.Parse(liveMatDict["fresnelStrength"].ToString());
								Debug.Log("Added a fresnelStrength: " + liveMaterial.fresnelStrength);
							}
							// One tile value is used for both axes of a map.
							if(liveMatDict.ContainsKey("diffuseMapTile") && liveMatDict["diffuseMapTile"].ToString() != string.Empty) {
								liveMaterial.diffuseTileX = float.Parse(liveMatDict["diffuseMapTile"].ToString());
								liveMaterial.diffuseTileY = float.Parse(liveMatDict["diffuseMapTile"].ToString());
								Debug.Log("Added a tiling: " + liveMaterial.diffuseTileX);
							}
							if(liveMatDict.ContainsKey("diffuseColor") && liveMatDict["diffuseColor"].ToString() != string.Empty) {
								string color = liveMatDict["diffuseColor"].ToString();
								string[] colorStrings = color.Split(new char[] {','});
								// Colours are "r,g,b,a" integers from 0 to 255: "255,0,0,128"
								// gives (1, 0, 0, 0.502).
								Color colorVal = new Color(int.Parse(colorStrings[0]) / 255f, int.Parse(colorStrings[1]) / 255f, int.Parse(colorStrings[2]) / 255f, int.Parse(colorStrings[3]) / 255f);
								liveMaterial.diffuseColor = colorVal;
								Debug.Log("Added a diffuseColor: " + color);
							}
							if(liveMatDict.ContainsKey("specularColor") && liveMatDict["specularColor"].ToString() != string.Empty) {
								string color = liveMatDict["specularColor"].ToString();
								string[] colorStrings = color.Split(new char[] {','});
								Color colorVal = new Color(int.Parse(colorStrings[0]) / 255f, int.Parse(colorStrings[1]) / 255f, int.Parse(colorStrings[2]) / 255f, int.Parse(colorStrings[3]) / 255f);
								liveMaterial.specColor = colorVal;
								Debug.Log("Added a specColor: " + color);
							}
							if(liveMatDict.ContainsKey("specularMapTile") && liveMatDict["specularMapTile"].ToString() != string.Empty) {
								liveMaterial.specularTileX = float.Parse(liveMatDict["specularMapTile"].ToString());
								liveMaterial.specularTileY = float.Parse(liveMatDict["specularMapTile"].ToString());
								Debug.Log("Added a specularMapTile: " + liveMaterial.specularTileX);
							}
							if(liveMatDict.ContainsKey("normalMapTile") && liveMatDict["normalMapTile"].ToString() != string.Empty) {
								liveMaterial.normalTileX = float.Parse(liveMatDict["normalMapTile"].ToString());
								liveMaterial.normalTileY = float.Parse(liveMatDict["normalMapTile"].ToString());
								Debug.Log("Added a normalMapTile: " + liveMaterial.normalTileX);
							}
							if(liveMatDict.ContainsKey("normalMapURL")) {
								TextureInfo textureInfo = new TextureInfo();
								if(liveMatDict["normalMapURL"].ToString() != string.Empty && liveMatDict["normalMapURL"].ToString() != " ") {
									textureInfo.URL = NetworkController.mediaURL + liveMatDict["normalMapURL"].ToString();
								}
								else {
									textureInfo.URL = string.Empty;
								}
								textureInfo.meshIndex = j;
								textureInfo.textureIndex = i;
								currentVisualProduct.normalTextures.Add(textureInfo);
								Debug.Log("Added a normal map: " + textureInfo.URL);
							}
							currentVisualProduct.textureRealtimeInfo[j][i] = liveMaterial;
						}
						else if(currentMaterial.ContainsKey("video")) {
							Dictionary<string, object> videoData = currentMaterial["video"] as Dictionary<string, object>;
							if(videoData.ContainsKey("videoURL")) {
								TextureInfo textureInfo = new TextureInfo();
								textureInfo.URL = NetworkController.mediaURL + videoData["videoURL"].ToString();
								textureInfo.meshIndex = j;
								textureInfo.textureIndex = i;
								currentVisualProduct.diffuseTextures.Add(textureInfo);
								currentVisualProduct.textureType[j][i] = "VIDEO";
							}
						}
						else {
							// With incremental textures, each material lists textures by
							// resolution and every one is recorded. The loaders then pick the
							// lowest resolution present through GetTextureURLByResolution.
							if(AppController.Instance.useIncrementalTextures) {
								if(currentMaterial.ContainsKey("textures")) {
									IList textures = currentMaterial["textures"] as IList;
									for(int k = 0; k < textures.Count; k++) {
										Dictionary<string, object> currentTexture = textures[k] as Dictionary<string, object>;
										if(currentTexture.ContainsKey("resolution")) {
											int res = int.Parse(currentTexture["resolution"].ToString());
											if(currentTexture.ContainsKey("diffuseURL")) {
												TextureInfo textureInfo = new TextureInfo();
												textureInfo.resolution = res;
												textureInfo.meshIndex = j;
												textureInfo.textureIndex = i;
												textureInfo.URL = NetworkController.mediaURL + currentTexture["diffuseURL"].ToString();
												currentVisualProduct.diffuseTextures.Add(textureInfo);
											}
											if(currentTexture.ContainsKey("diffuseURL2")) {
												TextureInfo textureInfo = new TextureInfo();
												textureInfo.resolution = res;
												textureInfo.meshIndex = j;
												textureInfo.textureIndex = i;
												textureInfo.URL = NetworkController.mediaURL + currentTexture["diffuseURL2"].ToString();
												currentVisualProduct.diffuseLightsTextures.Add(textureInfo);
											}
										}
									}
								}
							}
							else if(currentMaterial.ContainsKey("diffuseURL")) {
								TextureInfo textureInfo = new TextureInfo();
								Debug.Log("Setting up the diffuse url.");
								textureInfo.URL = NetworkController.mediaURL + currentMaterial["diffuseURL"].ToString();
								textureInfo.meshIndex = j;
								textureInfo.textureIndex = i;
								currentVisualProduct.diffuseTextures.Add(textureInfo);
								Debug.Log("Added a diffuse texture: " + textureInfo.URL);
								if(currentMaterial.ContainsKey("diffuseURL2") && currentMaterial["diffuseURL2"].ToString().Length > 3) {
									TextureInfo textureInfo2 = new TextureInfo();
									textureInfo2.meshIndex = j;
									textureInfo2.textureIndex = i;
									textureInfo2.URL = NetworkController.mediaURL + currentMaterial["diffuseURL2"].ToString();
									currentVisualProduct.diffuseLightsTextures.Add(textureInfo2);
								}
							}
							// The mode becomes the texture type in upper case, so "opaque" becomes
							// OPAQUE.
							if(currentMaterial.ContainsKey("mode")) {
								currentVisualProduct.textureType[j][i] = currentMaterial["mode"].ToString().ToUpper();
							}
						}
					}
					if(currentMaterial.ContainsKey("info")) {
						Dictionary<string, object> materialInfo = currentMaterial["info"] as Dictionary<string, object>;
						if(materialInfo.ContainsKey("buyNowURL")) {
							currentVisualProduct.materialBuyNowURL[j][i] = materialInfo["buyNowURL"].ToString();
						}
					}
					// A swatch is created for each material that has an image under swatchKey. Its
					// category is the model name and its label the material name, each empty when
					// missing.
					if(currentMaterial.ContainsKey(swatchKey)) {
						ColorSwatch swatch = new ColorSwatch();
						swatch.meshIndex = j;
						swatch.textureIndex = i;
						swatch.swatchURL = NetworkController.mediaURL + currentMaterial[swatchKey].ToString();
						if(currentModel.ContainsKey("name")) {
							swatch.categoryName = currentModel["name"].ToString();
						}
						else {
							swatch.categoryName = string.Empty;
						}
						if(currentMaterial.ContainsKey("name")) {
							swatch.textureName = currentMaterial["name"].ToString();
						}
						else {
							swatch.textureName = string.Empty;
						}
						currentVisualProduct.swatches.Add(swatch);
						
						// showSwatches turns on when two swatches in a row come from the same
						// mesh. Swatches on materials 0 and 1 of mesh 0 turn it on, while one
						// swatch on each of two meshes leaves it off.
						if(j == previousSwatchMeshIndex) {
							currentVisualProduct.showSwatches = true;
						}
						
						previousSwatchMeshIndex = j;
						
					}
				}
			}
			currentVisualProduct.swatchAmount = currentVisualProduct.swatches.Count;
		}
	}
	
	public void ToggleLights() {
		// Expects lightsOn to have been changed already; the routine reapplies materials and
		// reloads the shadow texture for the new state.
		StartCoroutine(ToggleLightsRoutine());
	}
	
	IEnumerator ToggleLightsRoutine() {
		// Acts only on a fully loaded product with lights. RefreshMaterial runs first so the
		// meshes take the lights or normal textures. LoadVisualProductShadow then skips the shadow
		// mesh, which is already loaded, and fetches the texture matching lightsOn. Finally the
		// shadow renderer's old texture and material are destroyed and a fresh copy of the light
		// or shadow material gets the new texture.
		if(currentVisualProduct.isFullyLoaded && currentVisualProduct.hasLights) {
			yield return StartCoroutine (RefreshMaterial());
			yield return StartCoroutine(LoadVisualProductShadow(false));
			if(currentVisualProduct.shadowMeshInstance != null) {
				if(currentVisualProduct.shadowMeshInstance.material != null) {
					if(currentVisualProduct.shadowMeshInstance.material.GetTexture("_MainTex") != null) {
						DestroyImmediate(currentVisualProduct.shadowMeshInstance.material.GetTexture("_MainTex"));
					}
					DestroyImmediate(currentVisualProduct.shadowMeshInstance.material);
				}
				if(AppController.Instance.lightsOn) {
					currentVisualProduct.shadowMeshInstance.material = Instantiate(baseLightMaterial) as Material;
				}
				else {
					currentVisualProduct.shadowMeshInstance.material = Instantiate(baseShadowMaterial) as Material;
				}
				currentVisualProduct.shadowMeshInstance.material.SetTexture("_MainTex", currentVisualProduct.shadowPlaneTexture);
			}
		}
	}
	
	IEnumerator LoadVisualData(bool forceDownload = false) {
		// Loads the shadow, meshes, textures and swatches in that order, each stage only when no
		// earlier one set downloadError. In the AR scene a lost marker stops the routine between
		// stages, and the loader UI shows stages 1 to 4.
		loadingStartedTime = Time.timeSinceLevelLoad;
		loadingTime = 0f;
		downloadError = string.Empty;
		
		Debug.Log(currentVisualProduct.id);
		Debug.Log("Downloading shadows");
		yield return StartCoroutine(LoadVisualProductShadow(forceDownload));
		if(downloadError == string.Empty) {
			if(Application.loadedLevelName == AppController.arSceneName) {
				if(currentTrackTarget == null) { // Product has been "unloaded", i.e. changed for another product already
					yield break;
				}
				ViewController.Instance.contentCtrl.SetARLoaderVisibility(true, 1);
			}
			Debug.Log("Downloading meshes");
			yield return StartCoroutine(LoadVisualProductModels(forceDownload));
		}
		if(downloadError == string.Empty) {
			if(Application.loadedLevelName == AppController.arSceneName) {
				if(currentTrackTarget == null) { // Product has been "unloaded", i.e. changed for another product already
					yield break;
				}
				ViewController.Instance.contentCtrl.SetARLoaderVisibility(true, 2);
			}
			// Textures and swatches are awaited in full only when preloading every product in the
			// start scene. Otherwise they keep running while this routine waits only for their
			// first round, so the model can appear before every variant is cached.
			if(AppController.Instance.downloadAllProductsOnLaunch && (Application.loadedLevelName == AppController.initialSceneName)) {
				Debug.Log("Downloading textures");
				yield return StartCoroutine(LoadVisualProductTextures(forceDownload));
				while(!currentVisualProduct.texturesInitLoaded && downloadError == string.Empty) {
					yield return null;
				}
			}
			else {
				Debug.Log("Downloading textures");
				StartCoroutine(LoadVisualProductTextures(forceDownload));
				while(!currentVisualProduct.texturesInitLoaded && downloadError == string.Empty) {
					yield return null;
				}
			}
		}
		if(downloadError == string.Empty) {
			if(Application.loadedLevelName == AppController.arSceneName) {
				if(currentTrackTarget == null) { // Product has been "unloaded", i.e. changed for another product already
					yield break;
				}
				ViewController.Instance.contentCtrl.SetARLoaderVisibility(true, 3);
			}
			if(AppController.Instance.downloadAllProductsOnLaunch && Application.loadedLevelName == AppController.initialSceneName) {
				Debug.Log("Downloading Swatches");
				yield return StartCoroutine(LoadVisualProductColorSwatches());
			}
			else {
				Debug.Log("Downloading Swatches");
				StartCoroutine(LoadVisualProductColorSwatches());
			}
			
			while(!currentVisualProduct.swatchesInitLoaded && downloadError == string.Empty) {
				yield return new WaitForEndOfFrame();
			}
			currentVisualProduct.isInitiallyLoaded = downloadError == string.Empty;
		}
		if(Application.loadedLevelName == AppController.arSceneName) {
			ViewController.Instance.contentCtrl.SetARLoaderVisibility(true, 4);
		}
		// A failure gets one retry that re-downloads everything, bypassing the cache; it is
		// started by name so RemoveTarget's StopCoroutine can stop it. After that, offline mode
		// moves on to the next product, and otherwise the user sees the error and loading is
		// released.
		if(downloadError != string.Empty) {
			Debug.Log("DownloadError: " + downloadError);
			if(!forceDownload && AppController.IsOnlineAvailable()) {
				yield return StartCoroutine("LoadVisualData", true);
			}
			else {
				if(!AppController.IsOnlineAvailable() && AppController.Instance.useOfflineMode) {
					loadingProductData = false;
					ChangeNextProduct();
					yield break;
				}
				else{
					AppController.DisplayNativeMessage("Download Failed!", "Error: " + downloadError + "(" + downloadError.Length + ")");
					if(Application.loadedLevelName == AppController.arSceneName) {
						ViewController.Instance.contentCtrl.SetARLoaderVisibility(false, 0);
					}
					loadingProductData = false;
				}
			}
		}
		else {
			// A successful load records the product as cached by name, which offline mode uses to
			// filter the product list.
			CacheController.Instance.SaveProductCachedByName(productList[currentProductIndex]["name"].ToString());
		}
	}
	
	IEnumerator LoadVisualProductShadow(bool forceDownload = false) {
		// The shadow mesh is fetched only once per product, but the texture on every call, because
		// the texture depends on lightsOn. Each asset comes from the cache unless forceDownload is
		// set; otherwise it is downloaded and saved to the cache, and offline mode without a
		// network fails instead. Assets are built only while a marker is tracked, but downloaded
		// bytes are cached either way.
		if(currentVisualProduct.hasShadow) {
			if(currentVisualProduct.shadowPlane == null) {
				if(CacheController.Instance.ProductIsCached(currentVisualProduct.shadowPlaneURL) && !forceDownload) {
					CacheController.Instance.LoadBytesFromDisk(currentVisualProduct.shadowPlaneURL);
					// The key is removed after use, so a later read of the same URL waits for
					// fresh bytes.
					while(!loadedBytes.ContainsKey(currentVisualProduct.shadowPlaneURL)) {
						yield return new WaitForEndOfFrame();
					}
					if(currentTrackTarget != null) { // Product has not been trashed
						currentVisualProduct.shadowPlane = CreateMeshFromBytes(loadedBytes[currentVisualProduct.shadowPlaneURL]);
					}
					loadedBytes.Remove(currentVisualProduct.shadowPlaneURL);
				}
				else {
					if(AppController.Instance.useOfflineMode && !AppController.IsOnlineAvailable()) {
						downloadError = "No Internet connection!";
						yield break;
					}
					else {
						WWW shadowPlaneWWW = new WWW(currentVisualProduct.shadowPlaneURL);
						Debug.Log(currentVisualProduct.shadowPlaneURL);
						// The request is polled once per frame and aborts on the first error it
						// reports.
						while(!shadowPlaneWWW.isDone) {
							if(shadowPlaneWWW.error != null) {
								downloadError = shadowPlaneWWW.error;
								shadowPlaneWWW.Dispose();
								yield break;
							}
							else {
								yield return new WaitForEndOfFrame();
							}
						}
						if(shadowPlaneWWW.bytes.Length > 0) {
							if(currentTrackTarget != null) { // Product has not been trashed
								currentVisualProduct.shadowPlane = MeshSerializer.ReadMeshFromWWW(shadowPlaneWWW);
							}
							CacheController.Instance.SaveBytesToDisk(shadowPlaneWWW.bytes, currentVisualProduct.shadowPlaneURL);
						}
						shadowPlaneWWW.Dispose();
					}
				}
			}
					string shadowTextureURL = string.Empty;
					if(AppController.Instance.lightsOn) {
						shadowTextureURL = currentVisualProduct.shadowPlaneTextureLightsURL;
					}
					else {
						shadowTextureURL = currentVisualProduct.shadowPlaneTextureURL;
					}
					if(CacheController.Instance.ProductIsCached(shadowTextureURL) && !forceDownload) {
						CacheController.Instance.LoadBytesFromDisk(shadowTextureURL);
						while(!loadedBytes.ContainsKey(shadowTextureURL)) {
							yield return new WaitForEndOfFrame();
						}
						if(currentTrackTarget != null) { // Product has not been trashed
							currentVisualProduct.shadowPlaneTexture = CreateShadowTextureFromBytes(loadedBytes[shadowTextureURL], AppController.Instance.lightsOn); // true to create alpha
						}
						loadedBytes.Remove(shadowTextureURL);
					}
					else {
						if(AppController.Instance.useOfflineMode && !AppController.IsOnlineAvailable()) {
							downloadError = "No Internet connection!";
							yield break;
						}
						else {
							WWW shadowTextureWWW = new WWW(shadowTextureURL);
							while(!shadowTextureWWW.isDone) {
								if(shadowTextureWWW.error != null) {
									downloadError = shadowTextureWWW.error;
									shadowTextureWWW.Dispose();
									yield break;
								}
								else {
									yield return new WaitForEndOfFrame();
								}
							}
							if(shadowTextureWWW.bytes.Length > 0) {
								if(currentTrackTarget != null) { // Product has not been trashed
									currentVisualProduct.shadowPlaneTexture = CreateShadowTextureFromBytes(shadowTextureWWW.bytes, AppController.Instance.lightsOn); // true to create alpha
								}
								CacheController.Instance.SaveBytesToDisk(shadowTextureWWW.bytes, shadowTextureURL);
							}
							shadowTextureWWW.Dispose();
						}
					}
		}
	}
	
	Mesh CreateMeshFromBytes(byte[] meshBytes) {
			return MeshSerializer.ReadMesh(meshBytes);
	}
	
	Texture2D CreateShadowTextureFromBytes(byte[] textureData, bool isLight = false) {
		// Turns a greyscale image into an alpha texture. For shadows the red channel becomes alpha
		// and the colour becomes black; for lights alpha is one minus red and the colour is kept.
		// The 1024 size is a placeholder that LoadImage replaces. The image is assumed square:
		// size is the square root of the pixel count, currensPoint walks the columns of a row and
		// currensPix counts rows.
		Texture2D shText = new Texture2D(1024, 1024, TRANSPARENT_FORMAT, false);
		shText.LoadImage(textureData);
		shText.name = "ShadowTex";
		Color[] shadPix = shText.GetPixels(0);
		int size = Mathf.RoundToInt(Mathf.Sqrt(shadPix.Length));
		int currensPix = 0;
		int currensPoint = -1;
		for(int i = 0; i < shadPix.Length; i++) {
			currensPoint++;
			if(isLight) {
				shadPix[i].a = ((shadPix[i].r * -1f) + 1f);
			}
			else {
				shadPix[i].a = shadPix[i].r;
				shadPix[i].r = 0;
				shadPix[i].g = 0;
				shadPix[i].b = 0;
			}
			if(shadowFadeMode == ShadowFadeMode.SMOOTH_CIRCLE) {
				// SMOOTH_CIRCLE divides the pixel's distance from the centre by the
				// centre-to-corner distance, so the ratio is 0 at the centre and 1 at the corners,
				// and the curve turns it into a share of shadowFadeAmount. For size 512, pixel
				// (256,256) has ratio 0 and (511,511) nearly 1. The result never goes below 0.
				float circleCoordinNum = Mathf.Sqrt(Vector2.SqrMagnitude(new Vector2(currensPoint, currensPix) - new Vector2(size/2f, size/2f)));
				float maxCoodirnNum = Mathf.Sqrt(Vector2.SqrMagnitude(new Vector2(size, size) - new Vector2(size/2f, size/2f)));
				shadPix[i].a = Mathf.Max(shadPix[i].a - Mathf.Lerp(0, shadowFadeAmount, shadowFadeCurve.Evaluate(circleCoordinNum/maxCoodirnNum)), 0f);
			}
			else if(shadowFadeMode == ShadowFadeMode.SMOOTH_EDGES) {
				// SMOOTH_EDGES fades within shadowFadeEdgePixels of each border: the full amount
				// is removed at the border and none at that distance. With 32 edge pixels, column
				// 16 loses half of shadowFadeAmount. Column and row fades both apply, so corners
				// lose more.
				if(currensPoint <= shadowFadeEdgePixels) {
					shadPix[i].a = Mathf.Max(shadPix[i].a - Mathf.Lerp(shadowFadeAmount, 0, ((float) currensPoint / (float) shadowFadeEdgePixels)), 0f);
				}
				else if(currensPoint > (size - shadowFadeEdgePixels)) {
					shadPix[i].a = Mathf.Max(shadPix[i].a - Mathf.Lerp(shadowFadeAmount, 0, Mathf.Abs(((float) size - (float) currensPoint) / ((float) shadowFadeEdgePixels))), 0f);
				}
				if(currensPix <= shadowFadeEdgePixels) {
					shadPix[i].a = Mathf.Max(shadPix[i].a - Mathf.Lerp(shadowFadeAmount, 0, ((float) currensPix / (float) shadowFadeEdgePixels)), 0f);
				}
				else if(currensPix > (size - shadowFadeEdgePixels)) {
					shadPix[i].a = Mathf.Max(shadPix[i].a - Mathf.Lerp(shadowFadeAmount, 0, Mathf.Abs(((float) size - (float) currensPix) / ((float) shadowFadeEdgePixels))), 0f);
				}
			}
			// For size 4 the row advances at i = 3, 7, 11 and so on, after the last pixel of each
			// row.
			if(i == size*(currensPix+1)-1) {
				currensPix++;
				currensPoint = -1;
			}
		}
		// The pixels go into a new texture of the loaded image's size, and the loaded texture is
		// destroyed.
		Texture2D returnTexture = new Texture2D(shText.width, shText.height, TRANSPARENT_FORMAT, false);
		returnTexture.name = "AlphaTex";
		DestroyImmediate(shText);
		shText = null;
		returnTexture.SetPixels(shadPix);
		returnTexture.Apply();
		shadPix = null;
		return returnTexture;
	}
	
	IEnumerator LoadVisualProductModels(bool forceDownload = false) {
		// Loads each mesh from the cache or the network, the same way as the shadow mesh. Corrupt
		// cached data that raises EndOfStreamException sets downloadError, which makes
		// LoadVisualData retry with a forced download. URLs of one character or less are skipped,
		// and a zero-byte download is only logged. meshesInitLoaded is set even when the marker
		// was lost and no mesh was built.
		int meshAmount = currentVisualProduct.mesh.Length;
		for(int i = 0; i < meshAmount; i++) {
				if(CacheController.Instance.ProductIsCached(currentVisualProduct.meshURL[i]) && !forceDownload) {
					CacheController.Instance.LoadBytesFromDisk(currentVisualProduct.meshURL[i]);
					
					while(!loadedBytes.ContainsKey(currentVisualProduct.meshURL[i])) {
						yield return new WaitForEndOfFrame();
					}
					try {
						if(currentTrackTarget != null) { // Product has not been trashed
							currentVisualProduct.mesh[i] = CreateMeshFromBytes(loadedBytes[currentVisualProduct.meshURL[i]]);
						}
					}
					catch(System.IO.EndOfStreamException e) {
						downloadError = e.ToString();
						yield break;
					}
					loadedBytes.Remove(currentVisualProduct.meshURL[i]);
				}
				else {
					if(AppController.Instance.useOfflineMode && !AppController.IsOnlineAvailable()) {
						downloadError = "No Internet connection!";
						yield break;
					}
					else {
						if(currentVisualProduct.meshURL[i].Length > 1) {
							WWW meshWWW = new WWW(currentVisualProduct.meshURL[i]);
							while(!meshWWW.isDone) {
								if(meshWWW.error != null) {
									downloadError = meshWWW.error;
									meshWWW.Dispose();
									yield break;
								}
								else {
									yield return new WaitForEndOfFrame();
								}
							}
							if(meshWWW.bytes.Length > 0) {
								if(currentTrackTarget != null) { // Product has not been trashed
									currentVisualProduct.mesh[i] = MeshSerializer.ReadMeshFromWWW(meshWWW);
								}
								CacheController.Instance.SaveBytesToDisk(meshWWW.bytes, currentVisualProduct.meshURL[i]);
							}
							else {
								Debug.LogError("Mesh received was zero bytes!");
							}
							meshWWW.Dispose();
							
						}
					}
			}
		}
		currentVisualProduct.meshesInitLoaded = true;
	}
	
	IEnumerator LoadVisualProductTextures(bool forceDownload = false) {
		// Only downloads into the cache; SetMaterial builds the textures later. Work goes in
		// rounds over the material index: round 0 fetches material 0 of every mesh, round 1
		// material 1, and so on. After the first round, texturesInitLoaded lets LoadVisualData
		// continue, and a round in which no mesh has that many materials ends the loop. Meshes
		// with 3 and 1 materials take rounds 0 to 2 plus an empty round 3.
		bool allTexturesLoaded = false;
		int textureIndex = 0;
		while(!allTexturesLoaded) {
			int texturesLoadedThisLoop = 0;
			if(currentVisualProduct == null) {
				yield break;
			}
			if(currentVisualProduct.mesh != null) {
				int meshAmount = currentVisualProduct.mesh.Length;
				for(int meshIndex = 0; meshIndex < meshAmount; meshIndex++) {
					if(textureIndex < currentVisualProduct.textureAmount[meshIndex]) {
						texturesLoadedThisLoop++;
						string textureType = currentVisualProduct.textureType[meshIndex][textureIndex];
						if(textureType == "LIVEMATERIAL") {
							// Live materials also need their specular and normal maps; a URL of
							// two characters or less means the map is absent.
							foreach(List<TextureInfo> liveTextures in new List<TextureInfo>[] {currentVisualProduct.specularTextures, currentVisualProduct.normalTextures}) {
							string liveTextureURL = GetTextureURLByResolution(liveTextures, meshIndex, textureIndex, 1);
							if(liveTextureURL.Length > 2) {
								Debug.Log("liveTextureURL: " + liveTextureURL);
								if(!CacheController.Instance.ProductIsCached(liveTextureURL) || forceDownload) {
									if(AppController.Instance.useOfflineMode && !AppController.IsOnlineAvailable()) {
										downloadError = "No Internet connection!";
										yield break;
									}
									else {
										WWW texWWW = new WWW(liveTextureURL);
										while(!texWWW.isDone) {
											if(texWWW.error != null) {
												downloadError = texWWW.error;
												texWWW.Dispose();
												yield break;
											}
											else {
												yield return new WaitForEndOfFrame();
											}
										}
										if(texWWW.bytes.Length > 0) {
											CacheController.Instance.SaveBytesToDisk(texWWW.bytes, liveTextureURL);
										}
										texWWW.Dispose();
										texWWW = null;
									}
								}
							}
							}
							if(currentVisualProduct.hasLights) {
								string specularURL = GetTextureURLByResolution(currentVisualProduct.specularLightsTextures, meshIndex, textureIndex, 1);
								if(specularURL.Length > 2) {
									if(!CacheController.Instance.ProductIsCached(specularURL) || forceDownload) {
										if(AppController.Instance.useOfflineMode && !AppController.IsOnlineAvailable()) {
											downloadError = "No Internet connection!";
											yield break;
										}
										else {
											Debug.Log("specularLightsURL: " + specularURL);
											WWW specLightsWWW = new WWW(specularURL);
											while(!specLightsWWW.isDone) {
												if(specLightsWWW.error != null) {
													downloadError = specLightsWWW.error;
													specLightsWWW.Dispose();
													yield break;
												}
												else {
													yield return new WaitForEndOfFrame();
												}
											}
											if(specLightsWWW.bytes.Length > 0) {
												CacheController.Instance.SaveBytesToDisk(specLightsWWW.bytes, specularURL);
											}
											specLightsWWW.Dispose();
											specLightsWWW = null;
										}
									}
								}
							}
						}
						
						// The diffuse image, or the movie for VIDEO slots, is fetched unless
						// already cached. Its lights variant is checked only when a diffuse URL
						// exists.
						string textureURL = GetTextureURLByResolution(currentVisualProduct.diffuseTextures, meshIndex, textureIndex, 1);
						if(textureURL != null && textureURL != string.Empty && textureURL != " ") {
							if(!CacheController.Instance.ProductIsCached(textureURL) || forceDownload) {
								if(AppController.Instance.useOfflineMode && !AppController.IsOnlineAvailable()) {
									downloadError = "No Internet connection!";
									yield break;
								}
								else {
									Debug.Log("textureURL: " + textureURL);
									WWW texWWW = new WWW(textureURL);
									while(!texWWW.isDone) {
										if(texWWW.error != null) {
											downloadError = texWWW.error;
											texWWW.Dispose();
											yield break;
										}
										else {
											yield return new WaitForEndOfFrame();
										}
									}
									if(texWWW.bytes.Length > 0) {
										// Video bytes are saved with two extra flags set, unlike
										// images.
										if(textureType == "VIDEO") {
											CacheController.Instance.SaveBytesToDisk(texWWW.bytes, textureURL, true, true);
										}
										else {
											CacheController.Instance.SaveBytesToDisk(texWWW.bytes, textureURL);
										}
									}
									texWWW.Dispose();
									texWWW = null;
								}
							}
							textureURL = GetTextureURLByResolution(currentVisualProduct.diffuseLightsTextures, meshIndex, textureIndex, 1);
							if(textureURL != string.Empty && textureURL != " ") {
								if(!CacheController.Instance.ProductIsCached(textureURL) || forceDownload) {
									if(AppController.Instance.useOfflineMode && !AppController.IsOnlineAvailable()) {
										downloadError = "No Internet connection!";
										yield break;
									}
									else {
										Debug.Log("textureLightsURL: " + textureURL);
										WWW texLightsWWW = new WWW(textureURL);
										while(!texLightsWWW.isDone) {
											if(texLightsWWW.error != null) {
												downloadError = texLightsWWW.error;
												texLightsWWW.Dispose();
												yield break;
											}
											else {
												yield return new WaitForEndOfFrame();
											}
										}
										if(texLightsWWW.bytes.Length > 0) {
											CacheController.Instance.SaveBytesToDisk(texLightsWWW.bytes, textureURL);
										}
										texLightsWWW.Dispose();
										texLightsWWW = null;
									}
								}
							}
						}
					}
				}
			}
			currentVisualProduct.texturesInitLoaded = true;
			textureIndex++;
			if(texturesLoadedThisLoop == 0) {
				allTexturesLoaded = true;
			}
		}
		currentVisualProduct.texturesFullyLoaded = true;
	}
	
	string GetTextureURLByResolution(List<TextureInfo> textureList, int meshIndex, int textureIndex, int resolution) {
		// Looks up the slot's entry at the requested resolution and, failing that, retries at
		// double the resolution up to 4096. Starting from 1 this tries 1, 2, 4 … 4096, so it
		// returns the lowest resolution present. Entries made without a resolution have 2 and are
		// found on the second try. The result is empty when no entry exists.
		string url = string.Empty;
		TextureInfo foundTexture = textureList.Find(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex && x.resolution == resolution);
		if(foundTexture != null) {
			url = foundTexture.URL;
		}
		else {
			if(resolution < 4096) {
				return GetTextureURLByResolution(textureList, meshIndex, textureIndex, resolution*2);
			}
		}
		return url;
	}
	
	public IEnumerator LoadVisualProductColorSwatches() {
		// Swatches are loaded when they will be shown, or when preloading all products. Preloading
		// loads them one at a time; otherwise they all start together.
		if(currentVisualProduct.showSwatches || (AppController.Instance.downloadAllProductsOnLaunch && (Application.loadedLevelName == AppController.initialSceneName))) {
			int swatchTexturesLoaded = 0;
			foreach(ColorSwatch swatch in currentVisualProduct.swatches) {
				if(AppController.Instance.downloadAllProductsOnLaunch && Application.loadedLevelName == AppController.initialSceneName) {
					yield return StartCoroutine(CreateColorSwatch(swatch));
				}
				else {
					StartCoroutine(CreateColorSwatch(swatch));
				}
			} 
			// The wait ends when every swatch is loaded, but swatchesInitLoaded is raised as soon
			// as the swatch for mesh 0, material 0 is ready. An error exits before the final flags
			// are set.
			while(swatchTexturesLoaded < currentVisualProduct.swatchAmount) {
				swatchTexturesLoaded = 0;
				foreach(ColorSwatch swatch in currentVisualProduct.swatches) {
					if(swatch.isLoaded) {
						swatchTexturesLoaded++;
						if(swatch.meshIndex == 0 && swatch.textureIndex == 0) {
							currentVisualProduct.swatchesInitLoaded = true;
						}
					}
				}
				if(downloadError != string.Empty) {
					yield break;
				}
				else {
					yield return new WaitForEndOfFrame();
				}
			}
		}
		// Both flags are set even when no swatches were loaded, so a product without swatches can
		// still be shown.
		currentVisualProduct.isFullyLoaded = true;
		currentVisualProduct.swatchesInitLoaded = true; // If swatches are not loaded, we want to show the product.
	}
	
	Texture2D CopyAlphaChannelFrom(Texture2D sourceTexture, Texture2D targetTexture) {
		// Copies the source's alpha onto the target, treating both textures as square. factor is
		// the ratio of pixel counts, and its square root is the step through the source. A 256×256
		// source and a 64×64 target give factor 16 and step 4, so every fourth source pixel in
		// each direction feeds one target pixel in order. Indexes are clamped to stay within both
		// textures, and a new texture is returned.
		Color32[] pixels = sourceTexture.GetPixels32();
		Color32[] targetPixels = targetTexture.GetPixels32();
		Color32[,] squaredPixels = CreateSquaredPixelsArray(pixels);
		Color32[,] squaredTargetPixels = CreateSquaredPixelsArray(targetPixels);
		float factor = (float) squaredPixels.Length / (float) squaredTargetPixels.Length;
		int pixelIndex = 0;
		for(float y = 0; y < sourceTexture.height; y += Mathf.Sqrt(factor)) {
			for(float x = 0; x < sourceTexture.width; x += Mathf.Sqrt(factor)) {
				targetPixels[Mathf.Min(pixelIndex, targetPixels.Length-1)].a = squaredPixels[Mathf.Min(Mathf.RoundToInt(x), sourceTexture.width-1), Mathf.Min(Mathf.RoundToInt(y), sourceTexture.height-1)].a;
				pixelIndex++;
			}
		}
		Texture2D returnTexture = new Texture2D(targetTexture.width, targetTexture.height, TRANSPARENT_FORMAT, false);
		returnTexture.SetPixels32(targetPixels);
		returnTexture.Apply();
		return returnTexture;
	}
	
	Color32[,] CreateSquaredPixelsArray(Color32[] pixels) {
		// Reshapes a row-by-row pixel list into [x, y] with a side length equal to the rounded
		// square root of its count. 16 pixels give a 4×4 grid, where pixel 5 lands at [1, 1].
		Color32[,] returnArray = new Color32[Mathf.RoundToInt(Mathf.Sqrt(pixels.Length)), Mathf.RoundToInt(Mathf.Sqrt(pixels.Length))];
		int currIndex = 0;
		for(int i = 0; i < Mathf.Sqrt(pixels.Length); i++) {
			for(int j = 0; j < Mathf.Sqrt(pixels.Length); j++) {
				returnArray[j, i] = pixels[currIndex];
				currIndex++;
			}
		}
		return returnArray;
	}
	
	IEnumerator CreateColorSwatch(ColorSwatch thisSwatch) {
		// A cached swatch is read back from the PNG that the download path saved after masking it
		// with the selector's alpha, so the mask is applied only once.
		if(CacheController.Instance.ProductIsCached(thisSwatch.swatchURL)) {
			CacheController.Instance.LoadBytesFromDisk(thisSwatch.swatchURL);
			while(!loadedBytes.ContainsKey(thisSwatch.swatchURL)) {
				yield return new WaitForEndOfFrame();
			}
			thisSwatch.swatchTexture = CreateProductTextureFromBytes(loadedBytes[thisSwatch.swatchURL], "TRANSPARENT");
			loadedBytes.Remove(thisSwatch.swatchURL);
		}
		else {
			if(AppController.Instance.useOfflineMode && !AppController.IsOnlineAvailable()) {
				downloadError = "No Internet connection!";
				yield break;
			}
			else {
				WWW swatchTextureData = new WWW(thisSwatch.swatchURL);
				while(!swatchTextureData.isDone) {
					if(swatchTextureData.error != null) {
						downloadError = swatchTextureData.error;
						swatchTextureData.Dispose();
						yield break;
					}
					else {
						yield return new WaitForEndOfFrame();
					}
				}
				if(swatchTextureData.bytes.Length > 0) {
					Texture2D swatchTexture = new Texture2D(4, 4, TRANSPARENT_FORMAT, false);
					swatchTexture.name = "SwatchTexture" + thisSwatch.meshIndex.ToString() + thisSwatch.textureIndex.ToString();
					swatchTextureData.LoadImageIntoTexture(swatchTexture);
					swatchTexture = CopyAlphaChannelFrom(ViewController.Instance.GetColorSwatchSelectorTexture(), swatchTexture);
					thisSwatch.swatchTexture = swatchTexture;
					CacheController.Instance.SaveBytesToDisk(swatchTexture.EncodeToPNG(), thisSwatch.swatchURL);
				}
				swatchTextureData.Dispose();
			}
		}
		
		// Create the colorswatch button if we are on the home screen
		if(currentTrackTarget != null) { // Product has not been trashed
			// A swatch button is created only while a marker is tracked.
			ViewController.Instance.CreateColorSwatch(thisSwatch);
		}
		
		// The swatch then waits until its material's diffuse texture is cached, so choosing it
		// later does not stall. A slot without a diffuse entry gives an empty URL and no wait.
		string cachedTextureURL = (currentVisualProduct.diffuseTextures.Find(x => x.meshIndex == thisSwatch.meshIndex && x.textureIndex == thisSwatch.textureIndex) ?? new TextureInfo()).URL;
		// Wait for the texture to get cached
		if(cachedTextureURL != string.Empty) {
			while(!CacheController.Instance.ProductIsCached(cachedTextureURL)) {
				yield return new WaitForEndOfFrame();
			}
		}
		if(ViewController.Instance.actionsCtrl != null) {
			ViewController.Instance.actionsCtrl.HideColorSwatchLoader(thisSwatch);
		}
		thisSwatch.isLoaded = true;
	}
	
	Texture2D CreateProductTextureFromWWW(WWW textureData, string textureMode) {
		return CreateProductTextureFromBytes(textureData.bytes, textureMode);
	}
	
	Texture2D CreateProductTextureFromBytes(byte[] textureBytes, string textureMode) {
		// Only the OPAQUE type uses the opaque format; every other type, including LIVEMATERIAL
		// and VIDEO, uses the transparent one. LoadImage replaces the 1024 placeholder size with
		// the image's own size. Transparent textures are applied with a mipmap update, all others
		// without.
		TextureFormat createFormat = TextureFormat.PVRTC_RGB4;
		if(textureMode == "OPAQUE") {
			createFormat = OPAQUE_FORMAT;
		}
		else {
			createFormat = TRANSPARENT_FORMAT;
		}
		Texture2D returnTex = new Texture2D(1024, 1024, createFormat, false);
		returnTex.name = "ProductTexture";
		returnTex.LoadImage(textureBytes);
		if(textureMode == "TRANSPARENT") {
			returnTex.Apply();
		}
		else {
			returnTex.Apply(false, false);
		}
		return returnTex;
	}
	
	Texture2D TargetRGBToAlpha(Texture2D originalTexture, Texture2D alphaContentTexture) {
		// Each pixel's alpha becomes the average of the other texture's red, green and blue: (0.9,
		// 0.6, 0.3) gives 0.6. Only as many pixels as the smaller texture has are changed.
		Color[] originalPix = originalTexture.GetPixels();
		Color[] alphaPix = alphaContentTexture.GetPixels();
		for(int i = 0; i < Mathf.Min(originalPix.Length, alphaPix.Length); i++) {
			originalPix[i].a = (alphaPix[i].r + alphaPix[i].g + alphaPix[i].b) / 3;
		}
		Texture2D returnTexture = new Texture2D(originalTexture.width, originalTexture.height, TRANSPARENT_FORMAT, false);
		returnTexture.SetPixels(originalPix);
		returnTexture.Apply();
		return returnTexture;
	}
	
	Texture2D CopyRGBToAlpha(Texture2D targetTex) {
		// Same averaging within one texture: (0.9, 0.6, 0.3) gives alpha 0.6. A new texture is
		// returned and the input is left as it was.
		Color[] originalPix = targetTex.GetPixels();
		for(int i = 0; i < originalPix.Length; i++) {
			originalPix[i].a = (originalPix[i].r + originalPix[i].g + originalPix[i].b) / 3;
		}
		Texture2D returnTexture = new Texture2D(targetTex.width, targetTex.height, TRANSPARENT_FORMAT, false);
		returnTexture.SetPixels(originalPix);
		returnTexture.Apply();
		return returnTexture;
	}
	
	public VisualProduct GetCurrentVisualProduct() {
		return currentVisualProduct;
	}
	
	IEnumerator LoadVisualProductByID(GameObject baseGameObj, bool createModel = true, bool trialDelay = false) {
		// Runs one load at a time, marked by loadingProductData, and is the usual entry point
		// after TrackTarget.
		if(loadingProductData) {
			Debug.Log("Loading product data already, returning.");
			yield break;
		}
		allowIDChange = false;
		loadingProductData = true;
		// Within the first tenth of a second of a level, the routine gives up when no marker is
		// tracked.
		if(Time.timeSinceLevelLoad < 0.1f && currentTrackTarget == null) {
			loadingProductData = false;
			yield break;
		}
		
		// With trialDelay, it waits until a correct trial id arrives or the trial is canceled,
		// allowing index changes meanwhile.
		if(trialDelay) {
			while(!correctTrialID) {
				allowIDChange = true;
				yield return new WaitForEndOfFrame();
				if(trialCanceled) {
					loadingProductData = false;
					yield break;
				}
			}
		}
		// A product that is already initially loaded is not reloaded. Otherwise it is read from
		// the product JSON and loaded, and an error or a lost marker ends the routine.
		if(!currentVisualProduct.isInitiallyLoaded) {
			if(createModel) {
				ViewController.Instance.contentCtrl.SetARLoaderVisibility(true, 0);
			}
			InitialiseVisualProduct();
			downloadError = string.Empty;
			
			yield return StartCoroutine("LoadVisualData", false);
			if(downloadError != string.Empty || ((Application.loadedLevelName == AppController.arSceneName) && currentTrackTarget == null)) {
				loadingProductData = false;
				if(createModel) {
					ViewController.Instance.contentCtrl.SetARLoaderVisibility(false, 0);	
				}
				yield break;
			}
		}
		// loadingStartedTime comes from the last LoadVisualData run; when loading was skipped, the
		// time is measured from that earlier load.
		loadingTime = Time.timeSinceLevelLoad - loadingStartedTime;
		
		
		CacheController.Instance.SaveProductCachedByName(productList[currentProductIndex]["name"].ToString());
		// With a marker still tracked, the product UI is shown and the model is built.
		if(createModel && currentTrackTarget != null) { // Make sure we are tracking the model, so we save resources.
			ViewController.Instance.contentCtrl.SetARLoaderVisibility(false, 0);
			if(currentVisualProduct.showSwatches && !AppController.Instance.useProductMiniMode) {
				ViewController.Instance.SetColorSwatchVisibility(true);
			}
			ViewController.Instance.ShowProductRelatedButtons();
			if(AppController.Instance.useBrandLogo) {
				ViewController.Instance.statusCtrl.ShowBrandLogo();
			}
			if(ViewController.Instance.statusCtrl != null) {
				ViewController.Instance.statusCtrl.ShowCloseButton();
				ViewController.Instance.StatusLabelShowProductName();
			}
			CreateModel(baseGameObj);
		}
	

		
		loadingProductData = false;
	}
	
	public void SetCurrentMeshes(Mesh[] newMeshes) {
		// Replaces the mesh array without touching meshAmount or the renderers.
		currentVisualProduct.mesh = newMeshes;
	}
	
	public Vector3[] GetCurrentProductCornerVectors() {
		// Returns the corners of the box around all meshes, in mesh space: 0–3 are the bottom
		// corners and 4–7 the top corners above them. Every mesh must be non-null. Before the
		// product is loaded, all eight are zero.
		Vector3[] cornerVectors = new Vector3[8];
		
		if(currentVisualProduct.isInitiallyLoaded && (currentVisualProduct.mesh[0] != null)) {
			Bounds totalMeshBounds = currentVisualProduct.mesh[0].bounds;
			for(int i = 1; i < currentVisualProduct.mesh.Length; i++) {
				totalMeshBounds.Encapsulate(currentVisualProduct.mesh[i].bounds);
			}
			
			Vector3 center = totalMeshBounds.center;
			Vector3 extents = totalMeshBounds.extents;
			cornerVectors[0] = new Vector3(center.x + extents.x, center.y - extents.y ,center.z - extents.z);
			cornerVectors[1] = new Vector3(center.x - extents.x, center.y - extents.y ,center.z - extents.z);
			cornerVectors[2] = new Vector3(center.x - extents.x, center.y - extents.y ,center.z + extents.z);
			cornerVectors[3] = new Vector3(center.x + extents.x, center.y - extents.y ,center.z + extents.z);
			cornerVectors[4] = new Vector3(center.x + extents.x, center.y + extents.y ,center.z - extents.z);
			cornerVectors[5] = new Vector3(center.x - extents.x, center.y + extents.y ,center.z - extents.z);
			cornerVectors[6] = new Vector3(center.x - extents.x, center.y + extents.y ,center.z + extents.z);
			cornerVectors[7] = new Vector3(center.x + extents.x, center.y + extents.y ,center.z + extents.z);
		}
		return cornerVectors;
	}
	
	public void ToggleDimensionsOverlay() {
		// Hiding destroys the line objects by name. Showing measures the combined mesh bounds and
		// draws, from the bottom corner at +x, −y, +z, a width line toward −x, a height line up to
		// the top and a depth line toward −z. Each line is drawn only when its text is non-empty.
		// Nothing is drawn or toggled while the product is unloaded.
		if(AppController.Instance.isProductDetailInfoVisible) {
			AppController.Instance.isProductDetailInfoVisible = !AppController.Instance.isProductDetailInfoVisible;
			if(GameObject.Find("width") != null) {
				DestroyImmediate(GameObject.Find("width"));
			}
			if(GameObject.Find("height") != null) {
				DestroyImmediate(GameObject.Find("height"));
			}
			if(GameObject.Find("depth") != null) {
				DestroyImmediate(GameObject.Find("depth"));
			}
		}
		else {
			if(currentVisualProduct.isInitiallyLoaded && (currentVisualProduct.mesh[0] != null)) {
				Bounds totalMeshBounds = currentVisualProduct.mesh[0].bounds;
				for(int i = 1; i < currentVisualProduct.mesh.Length; i++) {
					totalMeshBounds.Encapsulate(currentVisualProduct.mesh[i].bounds);
				}
				
				AppController.Instance.isProductDetailInfoVisible = !AppController.Instance.isProductDetailInfoVisible;
				Vector3 aPointVec, bPointVec;
   		
				Vector3 center = totalMeshBounds.center;
				Vector3 extents = totalMeshBounds.extents;
				aPointVec = new Vector3(center.x + extents.x, center.y - extents.y ,center.z + extents.z);
	
				if(currentVisualProduct.width != string.Empty) {
					bPointVec = new Vector3(center.x - extents.x, aPointVec.y, aPointVec.z);
										
					GameObject lObj1 = new GameObject("width");
					LineRenderer lineRen1 = lObj1.AddComponent<LineRenderer>();
					
					// Lines are parented to the product root and use local coordinates, so they
					// move and scale with the model.
					lObj1.transform.parent = currentVisualProduct.instancedRenderers[0].transform.parent;
					lObj1.transform.localPosition = Vector3.zero;
					
					lineRen1.sharedMaterial = baseLightMaterial;
					lineRen1.sharedMaterial.color = Color.white;
					
					lineRen1.useWorldSpace = false;
					
					lineRen1.SetVertexCount(2);
					lineRen1.SetPosition(0, aPointVec);
					lineRen1.SetPosition(1, bPointVec);
					
					
					GameObject lObjText1 = new GameObject("widthText");
					lObjText1.transform.parent = lObj1.transform;
					// bPointVec − (bPointVec − aPointVec)/2 is the midpoint of the line. The label
					// is pushed 10 units outward from it and scaled to a tenth.
					lObjText1.transform.localPosition = bPointVec - ((bPointVec-aPointVec)/2);
					lObjText1.transform.localPosition += new Vector3(0, 0, -10);
					lObjText1.transform.localRotation = Quaternion.Euler(new Vector3(90.0f, 180.0f, 0.0f));
					TextMesh tMesh1 = lObjText1.AddComponent<TextMesh>();
					tMesh1.alignment = TextAlignment.Center;
					tMesh1.anchor = TextAnchor.MiddleCenter;
					tMesh1.characterSize = 7.0f;
					tMesh1.fontSize = 200;
					tMesh1.text = currentVisualProduct.width;
					tMesh1.font = AppController.Instance.appFont;
					tMesh1.renderer.sharedMaterial = AppController.Instance.appFont.material;
					lObjText1.transform.localScale = Vector3.one * 0.1f;
				}
				if(currentVisualProduct.height != string.Empty) {
					bPointVec = new Vector3(aPointVec.x, center.y+extents.y, aPointVec.z);				
					GameObject lObj2 = new GameObject("height");
					LineRenderer lineRen2 = lObj2.AddComponent<LineRenderer>();
					
					lObj2.transform.parent = currentVisualProduct.instancedRenderers[0].transform.parent;
					lObj2.transform.localPosition = Vector3.zero;
					
					lineRen2.sharedMaterial = baseLightMaterial;
					lineRen2.sharedMaterial.color = Color.white;
					
					lineRen2.useWorldSpace = false;
					
					lineRen2.SetVertexCount(2);
					lineRen2.SetPosition(0, aPointVec);
					lineRen2.SetPosition(1, bPointVec);
					
					GameObject lObjText2 = new GameObject("heightText");
					lObjText2.transform.parent = lObj2.transform;
					lObjText2.transform.localPosition = bPointVec - ((bPointVec-aPointVec)/2);
					lObjText2.transform.localPosition += new Vector3(-10, 0, 0);
					lObjText2.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 180.0f, -90.0f));
					TextMesh tMesh2 = lObjText2.AddComponent<TextMesh>();
					tMesh2.alignment = TextAlignment.Center;
					tMesh2.anchor = TextAnchor.MiddleCenter;
					tMesh2.characterSize = 7.0f;
					tMesh2.fontSize = 200;
					tMesh2.text = currentVisualProduct.height;
					tMesh2.font = AppController.Instance.appFont;
					tMesh2.renderer.sharedMaterial = AppController.Instance.appFont.material;
					lObjText2.transform.localScale = Vector3.one * 0.1f;
				}
				if(currentVisualProduct.depth != string.Empty) {
					bPointVec = new Vector3(aPointVec.x, aPointVec.y, center.z-extents.z);
					
					GameObject lObj3 = new GameObject("depth");
					LineRenderer lineRen3 = lObj3.AddComponent<LineRenderer>();
					
					lObj3.transform.parent = currentVisualProduct.instancedRenderers[0].transform.parent;
					lObj3.transform.localPosition = Vector3.zero;
					
					lineRen3.sharedMaterial = baseLightMaterial;
					lineRen3.sharedMaterial.color = Color.white;
					
					lineRen3.useWorldSpace = false;
					
					lineRen3.SetVertexCount(2);
					lineRen3.SetPosition(0, aPointVec);
					lineRen3.SetPosition(1, bPointVec);
					
					
					GameObject lObjText3 = new GameObject("depthText");
					lObjText3.transform.parent = lObj3.transform;
					lObjText3.transform.localPosition = bPointVec - ((bPointVec-aPointVec)/2);
					lObjText3.transform.localPosition += new Vector3(-10, 0, 0);
					lObjText3.transform.localRotation = Quaternion.Euler(new Vector3(90.0f, 90.0f, 0.0f));
					TextMesh tMesh3 = lObjText3.AddComponent<TextMesh>();
					tMesh3.alignment = TextAlignment.Center;
					tMesh3.anchor = TextAnchor.MiddleCenter;
					tMesh3.characterSize = 7.0f;
					tMesh3.fontSize = 200;
					tMesh3.text = currentVisualProduct.depth;
					tMesh3.font = AppController.Instance.appFont;
					tMesh3.renderer.sharedMaterial = AppController.Instance.appFont.material;
					lObjText3.transform.localScale = Vector3.one * 0.1f;
				}
			}
		}
	}
	
	public string GetCurrentProductJson() {
		return Json.Serialize(productList[currentProductIndex]);
	}
	
	public void ToggleMovie() {
	}
	
	IEnumerator RefreshMaterial() {
			// Reapplies the selected swatch's material on each mesh that has one, then material 0
			// on every other mesh, one mesh at a time.
			int currentMeshIndex = 0;
			int currentTextureIndex = 0;
			bool[] materialsRefreshed = new bool[currentVisualProduct.meshAmount];
			foreach(ColorSwatch swatch in currentVisualProduct.swatches) {
				if(swatch.isSelected) {
					currentMeshIndex = swatch.meshIndex;
					currentTextureIndex = swatch.textureIndex;
					materialsRefreshed[swatch.meshIndex] = true;
					yield return StartCoroutine(SetMaterial(currentMeshIndex, currentTextureIndex));
				}
			}
			for(int i = 0; i < materialsRefreshed.Length; i++) {
				if(!materialsRefreshed[i]) {
					yield return StartCoroutine(SetMaterial(i, 0));
					Debug.Log("Refreshed non-swatch mesh: " + i);
					materialsRefreshed[i] = true;
				}
			}
	}
	
	public IEnumerator SetMaterial(int meshIndex, int textureIndex) {
		// Applies one material slot to a mesh. When swatches are shown, it first makes that slot's
		// swatch the only selected one on the mesh and waits for the swatch to load.
		if(currentVisualProduct.showSwatches) {
			foreach(ColorSwatch swatch in currentVisualProduct.swatches) {
				if(swatch.meshIndex == meshIndex) {
					if(swatch.textureIndex == textureIndex) {
						swatch.isSelected = true;
						while(!swatch.isLoaded) {
							yield return new WaitForEndOfFrame();
						}
					}
					else {
						swatch.isSelected = false;
					}
				}
			}
		}
		if(currentVisualProduct.instancedRenderers[meshIndex] != null) {
			// SetMeshShader gives the renderer a fresh material of the right kind, then textures
			// are built from the cache. When lights are on, the lights variant is used if present,
			// otherwise the normal one. The routine waits for the cache to deliver the bytes, so
			// those files must already be cached by LoadVisualProductTextures.
			SetMeshShader(meshIndex, textureIndex, currentVisualProduct.instancedRenderers[meshIndex]);
			Material currentMaterial = currentVisualProduct.instancedRenderers[meshIndex].material;
			Texture2D diffuseTex = null;
			string textureType = currentVisualProduct.textureType[meshIndex][textureIndex];
			string textureURL = string.Empty;
			if(AppController.Instance.lightsOn) {
				textureURL = (currentVisualProduct.diffuseLightsTextures.Find(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex) ?? currentVisualProduct.diffuseTextures.Find(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex) ?? new TextureInfo()).URL;
				Debug.Log("Setting texture url to lights url: " + textureURL);
			}
			else {
				textureURL = (currentVisualProduct.diffuseTextures.Find(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex) ?? new TextureInfo()).URL;
				Debug.Log("Setting texture url to normal url: " + textureURL);
			}
			if(textureURL != " " && textureURL != string.Empty) {
				CacheController.Instance.LoadBytesFromDisk(textureURL);
				while(!loadedBytes.ContainsKey(textureURL)) {
					yield return new WaitForEndOfFrame();
				}
				diffuseTex = CreateProductTextureFromBytes(loadedBytes[textureURL], textureType);
				loadedBytes.Remove(textureURL);
			}
			// VIDEO slots hand their URL to the Android plugin's full-screen movie player instead
			// of building a texture.
			if(textureType == "VIDEO") {
				Debug.Log("textureURL: " + textureURL);
				Debug.Log("path:" + Application.temporaryCachePath + "/" + CacheController.URLToName(textureURL, true));
				EtceteraAndroid.playMovie(textureURL, 0u, false, EtceteraAndroid.ScalingMode.AspectFit, true);
			}
			
			// A per-material buy-now link longer than three characters overrides the product link;
			// otherwise the product link is restored.
			if(AppController.Instance.showBuyNow) {
				if(currentVisualProduct.materialBuyNowURL[meshIndex][textureIndex] != null) {
					if(currentVisualProduct.materialBuyNowURL[meshIndex][textureIndex].Length > 3) {
						AppController.Instance.buyNowURL = currentVisualProduct.materialBuyNowURL[meshIndex][textureIndex];
					}
					else {
						AppController.Instance.buyNowURL = currentVisualProduct.baseBuyNowURL;
					}
				}
				else {
					AppController.Instance.buyNowURL = currentVisualProduct.baseBuyNowURL;
				}
			}
			
			// The old main texture is destroyed before the new one is set, so textures built here
			// do not pile up.
			if(textureType == "OPAQUE" || textureType == "TRANSPARENT") {
				if(currentMaterial.GetTexture("_MainTex") != null) {
					DestroyImmediate(currentMaterial.GetTexture("_MainTex"));
				}
				if(diffuseTex != null) {
					currentMaterial.SetTexture("_MainTex", diffuseTex);
				}
			}
			else if(textureType == "LIVEMATERIAL") {
				Texture2D specTex = null;
				if(AppController.Instance.lightsOn) {
					textureURL = (currentVisualProduct.specularLightsTextures.Find(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex) ?? currentVisualProduct.specularTextures.Find(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex) ?? new TextureInfo()).URL;
					
				}
				else {
					textureURL = (currentVisualProduct.specularTextures.Find(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex) ?? new TextureInfo()).URL;
				}
				if(textureURL != string.Empty && textureURL != " ") {
					CacheController.Instance.LoadBytesFromDisk(textureURL);
					while(!loadedBytes.ContainsKey(textureURL)) {
						yield return new WaitForEndOfFrame();
					}
					specTex = CreateProductTextureFromBytes(loadedBytes[textureURL], textureType);
					loadedBytes.Remove(textureURL);
				}
				// NORMALMAP
				Texture2D normalTex = null;
				textureURL = (currentVisualProduct.normalTextures.Find(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex) ?? new TextureInfo()).URL;
				if(textureURL != string.Empty && textureURL != " ") {
					CacheController.Instance.LoadBytesFromDisk(textureURL);
					while(!loadedBytes.ContainsKey(textureURL)) {
						yield return new WaitForEndOfFrame();
					}
					normalTex = CreateProductTextureFromBytes(loadedBytes[textureURL], textureType);
					loadedBytes.Remove(textureURL);
				}
				if(currentMaterial.GetTexture("_MainTex") != null) {
					DestroyImmediate(currentMaterial.GetTexture("_MainTex"));
				}
				if(currentMaterial.GetTexture("_SpecTex") != null) {
					DestroyImmediate(currentMaterial.GetTexture("_SpecTex"));
				}
				if(diffuseTex != null) {
					currentMaterial.SetTexture("_MainTex", diffuseTex);
				}
				if(specTex != null) {
					currentMaterial.SetTexture("_SpecTex", specTex);
				}
				if(normalTex != null) {
					currentMaterial.SetTexture("_BumpMap", normalTex);
				}
				
				// Live parameters come from LiveTextureInfo, holding the product's values or the
				// constructor defaults.
				LiveTextureInfo currentRealTimeInfo = currentVisualProduct.textureRealtimeInfo[meshIndex][textureIndex];
				currentMaterial.SetColor("_Color", currentRealTimeInfo.diffuseColor);
				currentMaterial.SetColor("_SpecColor", currentRealTimeInfo.specColor);
				currentMaterial.SetFloat("_SpecInt", currentRealTimeInfo.specIntensity);
				currentMaterial.SetFloat("_Shininess", currentRealTimeInfo.specSharpness);
				currentMaterial.SetFloat("_Fresnel", currentRealTimeInfo.fresnelStrength);
				currentMaterial.SetTextureScale("_MainTex", new Vector2(currentRealTimeInfo.diffuseTileX, currentRealTimeInfo.diffuseTileY));
				currentMaterial.SetTextureScale("_BumpMap", new Vector2(currentRealTimeInfo.normalTileX, currentRealTimeInfo.normalTileY));
				currentMaterial.SetTextureScale("_SpecTex", new Vector2(currentRealTimeInfo.specularTileX, currentRealTimeInfo.specularTileY));
			}
			else {
				Debug.LogWarning("Could not change material, texture type is not recognized: " + currentVisualProduct.textureType[meshIndex][textureIndex]);
			}
		}
	}
	
	void SetMeshShader(int meshIndex, int textureIndex, MeshRenderer mR) {
		// Destroys the renderer's current material and instantiates a copy of the matching base
		// material, so each mesh owns its material. Occlusion products always get the transparent
		// material. For a type not listed here, no new material is assigned.
		if(mR.material != null) {
			Destroy(mR.material);
		}
		if(!currentVisualProduct.hasOcclusion) {
			if(currentVisualProduct.textureType[meshIndex][textureIndex] == "OPAQUE") {
				mR.material = Instantiate(baseMaterial) as Material;
			}
			else if(currentVisualProduct.textureType[meshIndex][textureIndex] == "TRANSPARENT") {
				mR.material = Instantiate(baseTransparentMaterial) as Material;
			}
			else if(currentVisualProduct.textureType[meshIndex][textureIndex] == "LIVEMATERIAL") {
				mR.material = Instantiate(baseReflectiveMaterial) as Material;
			}
			else if(currentVisualProduct.textureType[meshIndex][textureIndex] == "GLASS") {
				mR.material = Instantiate(glassMaterial) as Material;
			}
			else if(currentVisualProduct.textureType[meshIndex][textureIndex] == "BRUSHEDSTEEL") {
				mR.material = Instantiate(brushedSteelMaterial) as Material;
			}
			else if(currentVisualProduct.textureType[meshIndex][textureIndex] == "CHROME") {
				mR.material = Instantiate(chromeMaterial) as Material;
			}
		}
		else {
			mR.material = Instantiate(baseTransparentMaterial) as Material;
		}
	}
	
	
	public void SetProductLocation(Vector3 newLocation) {
		// Moves horizontally only; the current altitude in y is kept.
		desiredPosition = new Vector3(newLocation.x, desiredPosition.y, newLocation.z);
	}
	
	public void AddToProductLocation(Vector3 addedLocation) {
		// The y part of the input is ignored, so altitude changes go through the altitude methods.
		desiredPosition += new Vector3(addedLocation.x, 0, addedLocation.z);
	}
	
	public void SetProductAltitude(float newAltitude, bool addScale = true) {
		// By default the altitude is multiplied by the x scale of the product's first child: 2
		// with a child scale of 0.5 gives 1.
		if(visualProduct != null && addScale && visualProduct.transform.GetChild(0) != null) {
			newAltitude *= visualProduct.transform.GetChild(0).localScale.x;
		}
		desiredPosition = new Vector3(desiredPosition.x, newAltitude, desiredPosition.z);
	}
	
	public void AddToProductAltitude(float addedAltitude) {
		desiredPosition += new Vector3(0, addedAltitude, 0);
	}
	
	void ResizeTexture(ref Texture2D tex, int newSize) {
		// Does nothing unless newSize is a power of two.
		if(Mathf.IsPowerOfTwo(newSize)) {
			Texture2D returnTexture = new Texture2D(newSize, newSize);
			int currentXandY = tex.width/newSize;
			for(int i = 0; i < newSize; i++) {
				for(int j = 0; j < newSize; j++) {
					Color averageC;
					averageC = new Color();
					int sum = 0;
					for(int i2 = 0; i2 < currentXandY; i2++) {
						for(int j2 = 0; j2 < currentXandY; j2++) {
							averageC += tex.GetPixel(j*currentXandY+i2, i*currentXandY+j2+i2);
							sum += 1;
						}
					}
					averageC /= sum;
					returnTexture.SetPixel(j, i, averageC);
				}
			}
			tex.Resize(newSize,newSize);
			tex.Apply();
			returnTexture.Apply();
			DestroyImmediate(tex);
			tex = returnTexture;
		}
	}
	
	public void ClearScreenshotFromMemory() {
		Destroy(screenshotTexture);
	}
	
	public void DeleteScreenshot() {
		File.Delete(Application.persistentDataPath + "/" + screenshotFileName);
	}
	
	public void SaveScreenshot() {
		StartCoroutine(SaveScreenshotRoutine());
	}
	
	IEnumerator SaveScreenshotRoutine() {
		// Hides the UI camera and enables post effects, then waits for the end of the frame so the
		// read captures a frame rendered without the UI.
		screenshotSaved = false;
		if(screenshotTexture != null) {
			Destroy(screenshotTexture);
			screenshotTexture = null;
		}
		Camera uiCam = GameObject.Find ("UICamera").GetComponent<Camera> ();
		ViewController.Instance.EnablePostProcessEffects();
		uiCam.enabled = false;
		yield return new WaitForEndOfFrame();
		
		screenshotTexture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		screenshotTexture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		screenshotTexture.Apply();
		yield return new WaitForEndOfFrame();
		screenshotSaved = true;
		// The file name is the app name plus the date and time with dots, slashes and colons
		// removed. It is saved as a PNG under persistentDataPath and its path is handed to
		// SharingController; screenshotSaved is already true before the file is written.
		string fileName = AppController.Instance.applicationName+ System.DateTime.Now.ToShortDateString()+System.DateTime.Now.ToLongTimeString();
		char[] trimChars = {'.', '/'};
		fileName = fileName.Replace(".", string.Empty);
		fileName = fileName.Replace("/", string.Empty);
		fileName = fileName.Replace(":", string.Empty);
		SaveTexture2DToPhotoAlbum(screenshotTexture, Application.persistentDataPath + "/" + fileName + ".png");
		SharingController.Instance.pathToImage = Application.persistentDataPath + "/" + fileName + ".png";
		ViewController.Instance.DisablePostProcessEffects();
		uiCam.enabled = true;
	}
	
	void SaveTexture2DToPhotoAlbum(Texture2D targetTexture, string path) {
		// Writes the PNG, then asks the Android plugin to add it to the gallery under the app name
		// plus the date and short time.
		var pngData = targetTexture.EncodeToPNG();
		using (var fs = System.IO.File.Create(path)) {
			fs.Write(pngData, 0, pngData.Length);
			fs.Close ();
		}
		EtceteraAndroid.saveImageToGallery(path, AppController.Instance.applicationName+ System.DateTime.Now.ToShortDateString()+System.DateTime.Now.ToShortTimeString());
		
	}
	
	
	void OnScreenshotReceived(Texture2D screenShot) {
		// Callback form that stores a ready texture and marks it as saved.
		screenshotTexture = screenShot;
		screenshotSaved = true;
	}
	
	void OnScreenShotTaken(string path) {
	}
	
	public void TrackTarget(LocalTrackTarget target) {
		TrackTarget(target.gameObject);
	}
	
	public void TrackTarget(GameObject targetObj, bool trialDelay = false) {
		// Ignored while another marker is tracked. The first tracked marker turns an unset index
		// into the first product, and loading starts unless a load is already running.
		if(currentTrackTarget == null) {
			if(currentProductIndex == -1) {
				currentProductIndex = 0;
			}
			currentTrackTarget = targetObj;
			if(!loadingProductData) {
				StartCoroutine(LoadVisualProductByID(currentTrackTarget, true, trialDelay));
			}
			ViewController.Instance.ToggleFocus(false);
			AppController.Instance.LogAnalyticsTimedEvent("TrackingTarget", true);
		}
	}
	
	public void UntrackTarget(GameObject targetObj) {
		RemoveTarget(targetObj);
	}
	
	void RemoveTarget(GameObject targetObj, bool startScanning = true) {
		// Destroys the product objects that follow the tracked marker, clears the product and its
		// UI, stops a LoadVisualData started by name and releases the loading guard.
		if(currentTrackTarget != null) {
			ImageTargetBehaviour itb = currentTrackTarget.GetComponent<ImageTargetBehaviour>();
			Object[] foundMarkers = FindObjectsOfType(typeof(MarkerFollower));
			foreach(MarkerFollower mf in foundMarkers){
				if(mf.GetTarget() == itb) {
					Destroy(mf.gameObject);
				}
			}
			currentTrackTarget = null;
		}
		ClearVisualProductFromMemory();
		ViewController.Instance.StatusLabelHideProductName();
		ViewController.Instance.SetColorSwatchVisibility(false);
		ViewController.Instance.HideProductRelatedButtons();
		ViewController.Instance.statusCtrl.HideBrandLogo();
		if(!AppController.Instance.hasProductMenu && !AppController.Instance.hasStartScreen) {
			ViewController.Instance.statusCtrl.HideCloseButton();
		}
		StopCoroutine("LoadVisualData");
		ViewController.Instance.contentCtrl.SetARLoaderVisibility(false, 0);
		loadingProductData = false;
		// The dimensions overlay is hidden through its own toggle, which destroys its line
		// objects.
		if(AppController.Instance.isProductDetailInfoVisible) {
			ToggleDimensionsOverlay();
		}
		AppController.Instance.LogAnalyticsTimedEvent("TrackingTarget", false);
		// ChangeProductByIndex passes startScanning false because it re-tracks at once and must
		// not restart focus or cloud recognition.
		if(startScanning) {
			if(!ViewController.Instance.screenShotVisible) {
				ViewController.Instance.ToggleFocus(true);
			}
			if(AppController.Instance.useCloudReco && ARController.Instance != null && AppController.Instance.scanMode) {
				ARController.Instance.EnableCloudReco();
			}
		}
	}
	
	void RemoveTarget(LocalTrackTarget target) {
		RemoveTarget(target.gameObject);
	}
	
	public void UntrackTarget(LocalTrackTarget target) {
		UntrackTarget(target.gameObject);
	}
	
	void CreateModel(GameObject markerTarget) {
		// Builds the product only when it is loaded, has at least one mesh and a marker is
		// tracked.
		if(currentVisualProduct == null) {
			return;
		}
		else {
			if(!currentVisualProduct.isInitiallyLoaded) {
				Debug.LogWarning("Creating model that is not loaded. Returning.");
				return;
			}
			else {
				if(currentVisualProduct.mesh.Length == 0) {
					Debug.LogWarning("Creating model that does not include any mesh data. Returning.");
					return;
				}
				else {
					if(currentTrackTarget == null) {
						Debug.Log("Currenttracktarget == null. Returning.");
						return;
					}
					else { // Everything is Okay and we can continue to create a model
						// The root follows the marker through MarkerFollower. Each mesh becomes a
						// child with a renderer, filter and box collider, and a ChangeMaterial
						// action "<mesh>#0" is queued for each mesh.
						GameObject prodObj = new GameObject(currentVisualProduct.id);
						MarkerFollower markerFol = prodObj.AddComponent<MarkerFollower>();
						markerFol.SetTarget(markerTarget.GetComponent<ImageTargetBehaviour>());
						for(int i = 0; i < currentVisualProduct.mesh.Length; i++) {
							
							GameObject mesh = new GameObject("Mesh" + i);
							currentVisualProduct.instancedRenderers[i] = mesh.AddComponent<MeshRenderer>();
							MeshFilter mFilter = mesh.AddComponent<MeshFilter>();
							mFilter.mesh = currentVisualProduct.mesh[i];
							ViewController.Instance.ActivateAction(ViewController.SDGUIAction.ChangeMaterial, i.ToString() + "#0");
							
							mesh.transform.parent = prodObj.transform;
							mesh.AddComponent<BoxCollider>();
						}
						// Occlusion products use the shadow mesh with the occluding material;
						// otherwise a shadow product gets the shadow plane with the light or
						// shadow material.
						if(currentVisualProduct.hasOcclusion) {
							GameObject occluderObject = new GameObject("OccluderObject");
							MeshRenderer mRend = occluderObject.AddComponent<MeshRenderer>();
							MeshFilter mFilter = occluderObject.AddComponent<MeshFilter>();
							mFilter.mesh = currentVisualProduct.shadowPlane;
							currentVisualProduct.occluderObject = occluderObject;
							mRend.material = occludingMaterial;
							occluderObject.transform.parent = prodObj.transform;
						}
						else if(currentVisualProduct.hasShadow) {
							GameObject shadowObj = new GameObject("Shadow");
							MeshRenderer mRend = shadowObj.AddComponent<MeshRenderer>();
							MeshFilter mFilter = shadowObj.AddComponent<MeshFilter>();
							mFilter.mesh = currentVisualProduct.shadowPlane;
							currentVisualProduct.shadowMeshInstance = mRend;
							if(AppController.Instance.lightsOn) {
								mRend.material = baseLightMaterial;
							}
							else {
								mRend.material = baseShadowMaterial;
							}
							mRend.material.SetTexture("_MainTex", currentVisualProduct.shadowPlaneTexture);
							shadowObj.transform.parent = prodObj.transform;
						}
						
						// One invisible ground plane is shared by all products and sits on the
						// GroundPlane layer. Its collider is 100×1×100 in local size under a
						// 100×1×100 scale, so it spans 10000 × 1 × 10000 world units.
						if(GameObject.Find("GroundPlane") == null) {
							GameObject groundPlane = GameObject.CreatePrimitive(PrimitiveType.Cube);
							groundPlane.name = "GroundPlane";
							groundPlane.renderer.enabled = false;
							BoxCollider bCollider = groundPlane.GetComponent<BoxCollider>();
							
							bCollider.size = new Vector3(100.0f, 1.0f, 100.0f);
							groundPlane.transform.localScale = new Vector3(100.0f, 1.0f, 100.0f);
							groundPlane.layer = LayerMask.NameToLayer("GroundPlane");
							groundPlane.transform.position = prodObj.transform.position;
							if(currentVisualProduct.useVerticalMovement) {
								groundPlane.AddComponent<GroundPlaneVertical>();
							}
						}
						else {
							Debug.Log("Ground plane done already!");
						}
						
						// Children are turned 180 degrees around Y, matching the rotation stored
						// in currentAssetRotation.
						foreach (GameObject mesh in prodObj.Children()) {
							mesh.transform.localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
						}
						currentAssetRotation = new Vector3(0.0f, 180.0f, 0.0f);
						visualProduct = prodObj;
						prodObj.transform.localScale = Vector3.one;
						if(AppController.Instance.useProductMiniMode) {
							isProductMini = true;
							StartCoroutine(ScaleModelToMiniBasedOnCamera());
						}
						
						Dictionary<string, string> analyticsData = new Dictionary<string, string>();
						analyticsData.Add("MarkerName", currentTrackTarget.GetComponent<ImageTargetBehaviour>().ImageTarget.Name);
						analyticsData.Add("ProductName", productList[currentProductIndex]["name"].ToString());
						analyticsData.Add("LoadingTimeInSeconds", Mathf.RoundToInt(loadingTime).ToString());
						AppController.Instance.LogAnalyticsEvent("ProductLoadedInARView", analyticsData);
					}
				}
			}
		}
	}
	
	IEnumerator ScaleModelToMiniBasedOnCamera() {
		// Waits a frame so the model is placed, then shrinks the root by 10% per pass while the
		// camera is inside the bounds of its mesh colliders, at least once and at most 100 times.
		yield return new WaitForEndOfFrame();
		Vector3 cameraLoc = GameObject.Find("ARCamera").transform.position;
		Bounds totalMeshBounds = new Bounds(visualProduct.transform.position, Vector3.zero);
		Bounds bigBounds = totalMeshBounds;
		int safeCounter = 0;
		while((totalMeshBounds.Contains(cameraLoc) || safeCounter == 0) && safeCounter < 100) {
			totalMeshBounds = new Bounds(visualProduct.transform.position, Vector3.zero);
			foreach (Collider col in visualProduct.GetComponentsInChildren<Collider>()) {
				if(col.transform.name.ToLower().Contains("mesh")) {
					totalMeshBounds.Encapsulate(col.bounds);
				}
			}
			// The first pass's bounds are kept for ReturnTrueSizeFromMini.
			if(safeCounter == 0) {
				bigBounds = new Bounds(totalMeshBounds.center, totalMeshBounds.size);
			}
			visualProduct.transform.localScale -= visualProduct.transform.localScale * 0.1f;
			safeCounter++;
			if(currentTrackTarget == null) {
				yield break;
			}
		}
		StartCoroutine(ReturnTrueSizeFromMini(bigBounds));
		// When more than one pass ran, currentAssetScale becomes the final scale divided by 1.5:
		// three passes give 0.9³ = 0.729 and a scale of 0.486. The root's own scale is then reset
		// to 1.
		if(safeCounter > 1) {
			currentAssetScale = (visualProduct.transform.localScale.x/1.5f);
		}
		visualProduct.transform.localScale = Vector3.one;
	}
	
	IEnumerator ReturnTrueSizeFromMini(Bounds originalBounds) {
		// Grows the saved bounds by a quarter and shows a help overlay while the camera is closer
		// to their centre than the length of their extents.
		originalBounds.extents += (originalBounds.extents * 0.25f);
		float originalAssetScale = currentAssetScale;
		int originalIndex = currentProductIndex;
		Transform arCamera = GameObject.Find("ARCamera").transform;
		ViewController.Instance.ShowMiniScaleHelp();
		while(Vector3.Magnitude(arCamera.transform.position - originalBounds.center) < Vector3.Magnitude(originalBounds.extents)) {
			// Changing product, a running load or a lost marker restores the saved scale and
			// exits.
			if(currentProductIndex != originalIndex || loadingProductData || currentTrackTarget == null) {
				ViewController.Instance.HideMiniScaleHelp();
				currentAssetScale = originalAssetScale;
				yield break;
			}
			else {
				ViewController.Instance.UpdateMiniScaleHelp(Vector3.Magnitude(originalBounds.extents), Vector3.Magnitude(arCamera.transform.position - originalBounds.center));
			}
			yield return new WaitForEndOfFrame();
		}
		ViewController.Instance.HideMiniScaleHelp();
		// Once the user has stepped back, the scale is lerped back with a factor that grows by the
		// frame time, reaching the saved scale at the latest when the factor hits 1. Swatches are
		// then shown again if the product has them.
		float timeSince = 0f;
		while(currentAssetScale < originalAssetScale) {
			currentAssetScale = Mathf.Lerp(currentAssetScale, originalAssetScale, timeSince);
			timeSince += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		
		if(currentVisualProduct.showSwatches) {
			ViewController.Instance.SetColorSwatchVisibility(true);
		}
		isProductMini = false;
	}
}
