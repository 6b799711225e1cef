/*
 * Lets staff edit one material's diffuse and specular colors, Fresnel strength, specular intensity
 * and sharpness through NGUI sliders. SetValuesToSliders converts the material's properties into
 * slider positions, records them as originals and only then sets the target material. Update
 * compares the sliders against those originals and, once they differ, writes the converted values
 * back to the material. Colors are handled as a hue position, a lightness and a saturation that
 * mixes toward gray; GetColor builds a color from these and SetColorSlider approximately inverts
 * it. SaveChanges writes the same slider values into every live material of the current product
 * description and passes the new JSON to the hosting page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class EditorController : MonoBehaviour {
	
	/// <summary>
	/// Set in Awake, so Instance is only valid once this component has woken; the last instance to
	/// wake wins.
	/// </summary>
	private static EditorController instance;
	
	private UISlider sliderDiffuseColor;
	/// <summary>
	/// Each orig field holds its slider's value as loaded by SetValuesToSliders; ValuesChanged
	/// compares against these, never against the previous frame.
	/// </summary>
	private float origSliderDiffuseColor;
	private UISlider sliderDiffuseColorLightness;
	private float origSliderDiffuseColorLightness;
	private UISlider sliderDiffuseColorSaturation;
	private float origSliderDiffuseColorSaturation;
	private UISprite sliderDiffuseColorSaturationSprite;
	private UISlider sliderFresnelStrength;
	private float origSliderFresnelStrength;
	private UISlider sliderSpecIntensity;
	private float origSliderSpecIntensity;
	private UISlider sliderSpecSharpness;
	private float origSliderSpecSharpness;
	private UISlider sliderSpecColor;
	private float origSliderSpecColor;
	private UISlider sliderSpecColorLightness;
	private float origSliderSpecColorLightness;
	private UISlider sliderSpecColorSaturation;
	private float origSliderSpecColorSaturation;
	private UISprite sliderSpecColorSaturationSprite;
	
	/// <summary>
	/// Stays null until SetValuesToSliders runs, which keeps Update from writing before any
	/// material is loaded.
	/// </summary>
	private Material targetMaterial;
	
	private GameObject saveButton;
	private GameObject toggleSlidersButton;

	public static EditorController Instance
	{
		get
		{
			return instance;
		}
	}

	void Awake () {
		instance = this;
	}

	// Use this for initialization
	void Start () {
		// Finds each slider by its scene path; a missing object or component makes the lookup
		// throw.
		this.sliderDiffuseColor = GameObject.Find("DiffuseColor/SliderBG").GetComponent<UISlider>();
		this.sliderDiffuseColorLightness = GameObject.Find("DiffuseLightness/SliderBG").GetComponent<UISlider>();
		this.sliderDiffuseColorSaturation = GameObject.Find("DiffuseSaturation/SliderBG").GetComponent<UISlider>();
		this.sliderDiffuseColorSaturationSprite = GameObject.Find("DiffuseSaturation/SliderBG/SliderColor").GetComponent<UISprite>();
		this.sliderFresnelStrength = GameObject.Find("FresnelStrength/SliderBG").GetComponent<UISlider>();
		this.sliderSpecIntensity = GameObject.Find("SpecIntensity/SliderBG").GetComponent<UISlider>();
		this.sliderSpecSharpness = GameObject.Find("SpecSharpness/SliderBG").GetComponent<UISlider>();
		this.sliderSpecColor = GameObject.Find("SpecColor/SliderBG").GetComponent<UISlider>();
		this.sliderSpecColorLightness = GameObject.Find("SpecLightness/SliderBG").GetComponent<UISlider>();
		this.sliderSpecColorSaturation = GameObject.Find("SpecSaturation/SliderBG").GetComponent<UISlider>();
		this.sliderSpecColorSaturationSprite = GameObject.Find("SpecSaturation/SliderBG/SliderColor").GetComponent<UISprite>();
		this.saveButton = GameObject.Find("SaveChanges");
		this.toggleSlidersButton = GameObject.Find("ToggleSliders");
		// The toggle button and the sliders stay hidden until SetValuesToSliders shows the toggle
		// button.
		this.toggleSlidersButton.SetActive(false);
		ToggleSliders(false);
	}
	
	public void ToggleSliders()
	{
		// The save button's active state doubles as the visibility flag, so this hides the sliders
		// when it is shown and shows them otherwise.
		this.ToggleSliders( !this.saveButton.activeSelf );
	}
	
	private void ToggleSliders( bool showSliders)
	{
		// Hides each slider's parent row object, which also hides the saturation tint sprites
		// beneath it.
		this.sliderDiffuseColor.transform.parent.gameObject.SetActive(showSliders);
		this.sliderDiffuseColorLightness.transform.parent.gameObject.SetActive(showSliders);
		this.sliderDiffuseColorSaturation.transform.parent.gameObject.SetActive(showSliders);
		this.sliderFresnelStrength.transform.parent.gameObject.SetActive(showSliders);
		this.sliderSpecIntensity.transform.parent.gameObject.SetActive(showSliders);
		this.sliderSpecSharpness.transform.parent.gameObject.SetActive(showSliders);
		this.sliderSpecColor.transform.parent.gameObject.SetActive(showSliders);
		this.sliderSpecColorLightness.transform.parent.gameObject.SetActive(showSliders);
		this.sliderSpecColorSaturation.transform.parent.gameObject.SetActive(showSliders);
		this.saveButton.SetActive(showSliders);
	}
	
	public void SaveChanges()
	{
		// The product description is parsed into nested dictionaries and lists; every live
		// material under ar.models[].productMaterials[] gets the same current slider values, and
		// only keys already present are overwritten.
		string json = AssetController.Instance.GetCurrentProductJson();
		Debug.Log( Application.dataPath );
		var product = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		
		//Check materials for change!
		if( product.ContainsKey ("ar") ) {
			var ar = product["ar"] as Dictionary<string,object>;
			if( ar.ContainsKey ("models") ) {
				var models = ar["models"] as IList;
				
				for( int i=0; i < models.Count; ++i ) {
					var model = models[i] as Dictionary<string, object>;
					if( model.ContainsKey ("productMaterials") ) {
						var productMaterials = model["productMaterials"] as IList;
						
						for( int j=0; j<productMaterials.Count; ++j ) {
							var productMaterial = productMaterials[j] as Dictionary<string,object>;
							if( productMaterial.ContainsKey("livematerial") ) {
								
								var liveMaterial = productMaterial["livematerial"] as Dictionary<string, object>;
								if( liveMaterial.ContainsKey("diffuseColor") ) {
									// Colors are stored as comma-separated 0–255 channels with
									// alpha; GetColor always returns alpha 1, so the last part is
									// always 255. For example, hue 0, lightness 0.8 and saturation
									// 0.25 gives "204,51,51,255".
									Color tmpColor = GetColor(this.sliderDiffuseColor.value, this.sliderDiffuseColorLightness.value, this.sliderDiffuseColorSaturation.value);
									liveMaterial["diffuseColor"] =  Mathf.RoundToInt(tmpColor.r*255.0f).ToString() +","+
										Mathf.RoundToInt(tmpColor.g*255.0f).ToString() +","+
										Mathf.RoundToInt(tmpColor.b*255.0f).ToString() +","+
										Mathf.RoundToInt(tmpColor.a*255.0f).ToString();
								}
								if( liveMaterial.ContainsKey("specularColor") ) {
									Color tmpColor = GetColor(this.sliderSpecColor.value, this.sliderSpecColorLightness.value, this.sliderSpecColorSaturation.value);
									liveMaterial["specularColor"] =  Mathf.RoundToInt(tmpColor.r*255.0f).ToString() +","+
										Mathf.RoundToInt(tmpColor.g*255.0f).ToString() +","+
											Mathf.RoundToInt(tmpColor.b*255.0f).ToString() +","+
											Mathf.RoundToInt(tmpColor.a*255.0f).ToString();
								}
								if( liveMaterial.ContainsKey("fresnelStrength") ) {
									// Stored as the raw slider value, matching how _Fresnel is
									// read.
									liveMaterial["fresnelStrength"] = this.sliderFresnelStrength.value.ToString(CultureInfo.InvariantCulture);
								}
								if( liveMaterial.ContainsKey("specularIntensity") ) {
									// Inverse of the load conversion: slider 0.5 is saved as 5.
									liveMaterial["specularIntensity"] = (this.sliderSpecIntensity.value*10.0f).ToString(CultureInfo.InvariantCulture);
								}
								if( liveMaterial.ContainsKey("specularSharpness") ) {
									// Maps slider 0–1 to 2–8, as SetValuesToMaterial does; slider
									// 0.5 saves as 5.
									liveMaterial["specularSharpness"] = ((this.sliderSpecSharpness.value*6.0f)+2.0f).ToString(CultureInfo.InvariantCulture);
								}
								productMaterial["livematerial"] = liveMaterial;
								productMaterials[j] = productMaterial;
								model["productMaterials"] = productMaterials;
								models[i] = model;
								ar["models"] = models;
								product["ar"] = ar;
								// Re-serializing after each live material keeps json current with
								// every edit so far; if no live material is found, the text from
								// GetCurrentProductJson is sent unchanged.
								json = MiniJSON.Json.Serialize(product);
							}
						}
					}
				}
			}
		}
		// Calls the JavaScript function ProductJsonChanged on the hosting web page; ToggleSliders
		// then hides the sliders, because the save button is visible at this point.
		Application.ExternalCall("ProductJsonChanged", json);
		ToggleSliders();
	}
	
	public void SetValuesToSliders(Material currentMaterial)
	{
		// Each slider value is the inverse of the conversion SetValuesToMaterial applies. Each
		// original is captured right after it, so Update sees no change until the user moves a
		// slider.
		this.sliderFresnelStrength.value = currentMaterial.GetFloat("_Fresnel");
		this.origSliderFresnelStrength = this.sliderFresnelStrength.value;
		// _SpecInt is stored at ten times the slider value, so 5 becomes 0.5.
		this.sliderSpecIntensity.value = currentMaterial.GetFloat("_SpecInt")/10.0f;
		this.origSliderSpecIntensity = this.sliderSpecIntensity.value;

		float sharpnessTmp = currentMaterial.GetFloat("_Shininess");
		Debug.Log ("Sharpness before: " + sharpnessTmp);
		// Inverts the 2–8 shininess range to 0–1: 8 becomes (8 − 2) / 6 = 1, and 2 becomes 0.
		sharpnessTmp -= 2.0f;
		sharpnessTmp /= 6.0f;
		this.sliderSpecSharpness.value = sharpnessTmp;
		Debug.Log ("Sharpness after: " + sharpnessTmp);
		this.origSliderSpecSharpness = this.sliderSpecSharpness.value;



		Color diffuseColorTmp = currentMaterial.GetColor("_Color");
		Color specColorTmp = currentMaterial.GetColor("_SpecColor");
		this.SetColorSlider(this.sliderDiffuseColor, this.sliderDiffuseColorLightness, this.sliderDiffuseColorSaturation, diffuseColorTmp);
		this.origSliderDiffuseColor = this.sliderDiffuseColor.value;
		this.origSliderDiffuseColorLightness = this.sliderDiffuseColorLightness.value;
		this.origSliderDiffuseColorSaturation = this.sliderDiffuseColorSaturation.value;
		
		this.SetColorSlider(this.sliderSpecColor, this.sliderSpecColorLightness, this.sliderSpecColorSaturation, specColorTmp);
		this.origSliderSpecColor = this.sliderSpecColor.value;
		this.origSliderSpecColorLightness = this.sliderSpecColorLightness.value;
		this.origSliderSpecColorSaturation = this.sliderSpecColorSaturation.value;

		this.UpdateSaturationSliderColor();
		toggleSlidersButton.SetActive(true);
		// Assigned last, so Update, which needs a non-null target, starts only once all originals
		// are recorded.
		this.targetMaterial = currentMaterial;
	}
	
	/// <summary>
	/// The brightest channel becomes lightness, the smallest divided by the brightest becomes
	/// saturation (1 for black, as for any gray), and the hue position is estimated from the
	/// remaining middle channel. For example, (0.8, 0.4, 0.2) gives lightness 0.8 and saturation
	/// 0.25.
	/// </summary>
	private void SetColorSlider(UISlider colorSlider, UISlider colorLightSlider, UISlider colorSaturationSlider, Color sourceColor)
	{
		float lightness = 0.0f;
		if( sourceColor.r > lightness ) {
			lightness = sourceColor.r;
		}
		if( sourceColor.g > lightness ) {
			lightness = sourceColor.g;
		}
		if( sourceColor.b > lightness ) {
			lightness = sourceColor.b;
		}
		colorLightSlider.value = lightness;
		
		
		float saturation = 1.0f;
		if( sourceColor.r < saturation ) {
			saturation = sourceColor.r;
		}
		if( sourceColor.g < saturation ) {
			saturation = sourceColor.g;
		}
		if( sourceColor.b < saturation ) {
			saturation = sourceColor.b;
		}
		colorSaturationSlider.value = (lightness > 0.0f ? saturation/lightness : 1.0f);
		
		
		// Sets the smallest channel to 0 and the largest to 1, while the middle channel keeps its
		// raw value; (0.8, 0.4, 0.2) becomes (1, 0.4, 0).
		Color colorTmp = sourceColor;
		
		if( colorTmp.r == saturation ) {
			colorTmp.r = 0;
		}
		if( colorTmp.g == saturation ) {
			colorTmp.g = 0;
		}
		if( colorTmp.b == saturation ) {
			colorTmp.b = 0;
		}
		
		if( colorTmp.r == lightness ) {
			colorTmp.r = 1.0f;
		}
		if( colorTmp.g == lightness ) {
			colorTmp.g = 1.0f;
		}
		if( colorTmp.b == lightness ) {
			colorTmp.b = 1.0f;
		}

		float colorFloat = 0.0f;
		float finalR = colorTmp.r;
		float finalG = colorTmp.g;
		float finalB = colorTmp.b;
		
		// Picks a hue position from which channel is 1 and which other channel is nonzero; (1,
		// 0.4, 0) gives Lerp(1, 0.85, 0.4) = 0.94. For a gray, every channel equals the minimum
		// and is zeroed first, so no branch matches and the hue stays 0.
		if( finalR == 1.0f ) {
			if( finalG > 0.0f ) {
				colorFloat = Mathf.Lerp(1.0f, 0.85f, finalG);
			} else if( finalB > 0.0f ) {
				colorFloat = Mathf.Lerp(0.0f, 0.17f, finalB);
			} else {
				colorFloat = 0.0f;
			}
		} else if( finalG == 1.0f ) {
			if( finalR > 0.0f ) {
				colorFloat = Mathf.Lerp(0.68f, 0.85f, finalR);
			} else if( finalB > 0.0f ) {
				colorFloat = Mathf.Lerp(0.68f, 0.5f, finalB);
			} else {
				colorFloat = 0.68f;
			}
		} else if( finalB == 1.0f ) {
			if( finalR > 0.0f ) {
				colorFloat = Mathf.Lerp(0.34f, 0.17f, finalR);
			} else if( finalG > 0.0f ) {
				colorFloat = Mathf.Lerp(0.34f, 0.5f, finalG);
			} else {
				colorFloat = 0.34f;
			}
		}
		
		colorSlider.value = colorFloat;
	}
	
	// Update is called once per frame
	void Update () {
		// Because the originals are only taken when a material loads, once any slider differs from
		// them the material and tint sprites are rewritten every frame.
		if( this.ValuesChanged() && this.targetMaterial != null ) {
			this.SetValuesToMaterial();
			this.UpdateSaturationSliderColor();
		}
	}
	
	/// <summary>
	/// Tints each saturation slider with its row's pure hue at full lightness, so the slider shows
	/// which hue is being mixed toward gray.
	/// </summary>
	private void UpdateSaturationSliderColor()
	{
		this.sliderSpecColorSaturationSprite.color = GetColor(this.sliderSpecColor.value, 1.0f, 0.0f);
		this.sliderDiffuseColorSaturationSprite.color = GetColor(this.sliderDiffuseColor.value, 1.0f, 0.0f);
	}
	
	private void SetValuesToMaterial()
	{
		this.targetMaterial.SetColor("_Color", GetColor(this.sliderDiffuseColor.value, this.sliderDiffuseColorLightness.value, this.sliderDiffuseColorSaturation.value) );
		this.targetMaterial.SetColor("_SpecColor", GetColor(this.sliderSpecColor.value, this.sliderSpecColorLightness.value, this.sliderSpecColorSaturation.value) );
		// Maps slider 0–1 to _Shininess 2–8 and to _SpecInt 0–10, the inverses of the conversions
		// in SetValuesToSliders.
		this.targetMaterial.SetFloat("_Shininess", (this.sliderSpecSharpness.value*6.0f)+2.0f );
		this.targetMaterial.SetFloat("_SpecInt", this.sliderSpecIntensity.value*10.0f);
		this.targetMaterial.SetFloat("_Fresnel", this.sliderFresnelStrength.value);
	}
	
	
	/// <summary>
	/// Converts a hue position in 0–1 to a pure color in six equal segments: red at 0, magenta at
	/// 1/6, blue at 2/6, cyan at 3/6, green at 4/6, yellow at 5/6 and back to red at 1. A position
	/// outside 0–1 matches no segment and leaves all channels at 0.
	/// </summary>
	private Color GetColor(float colorValue, float lightnessValue, float saturationValue)
	{
		Color finalColor;
		finalColor = new Color();
		
		if( colorValue >= 0.0f && colorValue < (1.0f/6.0f) ) {
			finalColor.r = 1.0f;
			finalColor.g = 0.0f;
			finalColor.b = Mathf.Clamp01(colorValue*6.0f);
		}
		//0 - 0,1666666
		
		else if( colorValue >= (1.0f/6.0f) && colorValue < 2.0f/6.0f ) {
			finalColor.r = Mathf.Lerp(1.0f, 0.0f, (colorValue-(1.0f/6.0f))*6.0f);
			finalColor.g = 0.0f;
			finalColor.b = 1.0f;
		}
		//0,1666 - 0,3333333
		
		
		else if( colorValue >= (2.0f/6.0f) && colorValue < 3.0f/6.0f ) {
			finalColor.r = 0.0f;
			finalColor.g = (colorValue-(2.0f/6.0f))*6.0f;
			finalColor.b = 1.0f;
		}
		//0,33333334 - 0,5
		
		
		else if( colorValue >= (3.0f/6.0f) && colorValue < 4.0f/6.0f ) {
			finalColor.r = 0.0f;
			finalColor.g = 1.0f;
			finalColor.b = Mathf.Lerp(1.0f, 0.0f, (colorValue-(3.0f/6.0f))*6.0f);
		}
		//0,5 - 0,6666667
		
		
		else if( colorValue >= (4.0f/6.0f) && colorValue < 5.0f/6.0f ) {
			finalColor.r = (colorValue-(4.0f/6.0f))*6.0f;
			finalColor.g = 1.0f;
			finalColor.b = 0.0f;
		}
		//0,6666667 - 0,8333333
		
		
		else if( colorValue >= (5.0f/6.0f) && colorValue <= 6.0f/6.0f ) {
			finalColor.r = 1.0f;
			finalColor.g = Mathf.Lerp(1.0f, 0.0f, (colorValue-(5.0f/6.0f))*6.0f);
			finalColor.b = 0.0f;
		}
		//0,8333333 - 1,0
		
		
		finalColor = new Color(Mathf.Lerp(0.0f, finalColor.r, lightnessValue),
		                       Mathf.Lerp(0.0f, finalColor.g, lightnessValue),
		                       Mathf.Lerp(0.0f, finalColor.b, lightnessValue), 1.0f);
		
		// The step before scales the hue toward black by lightness; this one mixes toward a gray
		// of that lightness by saturation. Hue 0, lightness 0.8 and saturation 0.25 give (0.8, 0,
		// 0) and then (0.8, 0.2, 0.2). Alpha is always 1.
		finalColor = new Color(Mathf.Lerp(finalColor.r, lightnessValue, saturationValue), 
		                       Mathf.Lerp(finalColor.g, lightnessValue, saturationValue), 
		                       Mathf.Lerp(finalColor.b, lightnessValue, saturationValue), 1.0f);
		return finalColor;
	}
	
	private bool ValuesChanged()
	{
		// True while any slider differs from its value at load; floats are compared exactly, so a
		// slider moved back to exactly its loaded value counts as unchanged.
		if( (this.origSliderDiffuseColor != this.sliderDiffuseColor.value) || 
		   (this.origSliderDiffuseColorLightness != this.sliderDiffuseColorLightness.value) || 
		   (this.origSliderDiffuseColorSaturation != this.sliderDiffuseColorSaturation.value) || 
		   (this.origSliderFresnelStrength != this.sliderFresnelStrength.value) || 
		   (this.origSliderSpecColor != this.sliderSpecColor.value) || 
		   (this.origSliderSpecColorLightness != this.sliderSpecColorLightness.value) || 
		   (this.origSliderSpecColorSaturation != this.sliderSpecColorSaturation.value) || 
		   (this.origSliderSpecIntensity != this.sliderSpecIntensity.value) || 
		   (this.origSliderSpecSharpness != this.sliderSpecSharpness.value) )
		{
			return true;
		}
		
		return false;
	}
}
