// Job 6: swatches, lights and switching products in the AR scene.
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;
using Xunit;

public class SwatchTests {
	/// <summary>
	/// Textures are compared by the colour of their pixel (0,0) only, written as hex, so two
	/// textures that share that pixel compare equal.
	/// </summary>
	static string Tex(Session s, string path) {
		return ((Color32)((Texture2D)s.Find(path).GetComponent<MeshRenderer>().material.mainTexture).GetPixel(0, 0)).ToHex();
	}

	// Changes one product in the served products file before the launch downloads it.
	static void EditProduct(Session s, string id, Action<Dictionary<string, object>> edit) {
		// The served products file sits under MediaPath/v2/live/Jalrovex/1.0. The edit must happen
		// before the session's first wait lets the launch download it.
		string path = Path.Combine(s.MediaPath, "v2", "live", "Jalrovex", "1.0", "products.json");
		List<object> products = (List<object>)Json.Deserialize(File.ReadAllText(path));
		// The id is compared as text, so a numeric id parsed from JSON still matches "1001". If no
		// product has the id, edit receives null.
		edit((Dictionary<string, object>)products.Find(p => ((Dictionary<string, object>)p)["id"].ToString() == id));
		File.WriteAllText(path, Json.Serialize(products));
	}

	/// <summary>
	/// Returns the first productMaterials entry of the model at index model in product.ar.models.
	/// It throws if either list is too short.
	/// </summary>
	static Dictionary<string, object> FirstMaterial(Dictionary<string, object> product, int model) {
		List<object> models = (List<object>)((Dictionary<string, object>)product["ar"])["models"];
		return (Dictionary<string, object>)((List<object>)((Dictionary<string, object>)models[model])["productMaterials"])[0];
	}

	static bool Selected(Session s, string swatch) {
		// A swatch counts as selected when its child named "Selected" is active.
		return s.Find(swatch).transform.Find("Selected").gameObject.activeSelf;
	}

	[Fact]
	public void TappingASwatchChangesTheMeshTextureAndTheSelection() {
		using (Session s = new Session()) {
			s.Do("wait 6", "tap GoToARScene", "wait 3", "marker marker01 found", "wait 4");
			Assert.True(Selected(s, "0_0Swatch"));
			// Tapping 0_2 moves the selection away from 0_0, but 1_0 stays selected. The selection
			// is therefore kept apart for each leading number.
			s.Do("tap 0_2Swatch/Button", "wait 1");
			Assert.Equal("#2850C8FF", Tex(s, "1001/Mesh0"));
			Assert.True(Selected(s, "0_2Swatch"));
			Assert.False(Selected(s, "0_0Swatch"));
			Assert.True(Selected(s, "1_0Swatch"));
		}
	}

	[Fact]
	public void LightsToggleSwapsTexturesShadowAndSpriteAndAProductWithoutLightsTurnsThemOff() {
		using (Session s = new Session()) {
			// Opening through a link that carries the product id starts the AR scene on product
			// 1002 instead of the default product.
			s.Do("wait 6", "link jalrovex://open?jalrovexid=1002", "wait 3", "marker marker01 found", "wait 4");
			string day = Tex(s, "1002/Mesh0");
			s.Do("tap ToggleLights", "wait 1");
			Assert.Equal("lightsOn", s.Find("ToggleLights").GetComponent<UISprite>().spriteName);
			Assert.NotEqual(day, Tex(s, "1002/Mesh0"));
			// With the lights on, the shadow switches to the Unlit/Transparent shader. Turning
			// them off restores Transparent/Diffuse and the day texture.
			Assert.Equal("Unlit/Transparent", s.Find("1002/Shadow").GetComponent<MeshRenderer>().material.shader.name);
			s.Do("tap ToggleLights", "wait 1");
			Assert.Equal("lightsOff", s.Find("ToggleLights").GetComponent<UISprite>().spriteName);
			Assert.Equal(day, Tex(s, "1002/Mesh0"));
			Assert.Equal("Transparent/Diffuse", s.Find("1002/Shadow").GetComponent<MeshRenderer>().material.shader.name);
			// The lights are left on before switching to 1003, a product without lights. The
			// switch must turn the lights flag off.
			s.Do("tap ToggleLights", "wait 1", "tap NextProduct", "wait 4");
			Assert.NotNull(s.Find("1003"));
			Assert.False(AppController.Instance.lightsOn);
		}
	}

	[Fact]
	public void LightsKeepTheDayTexturesOfMaterialsWithoutLightsTextures() {
		using (Session s = new Session()) {
			// This makes 1003 a two_state product with a lit shadow texture while its materials
			// keep no lights textures. Toggling the lights then has to leave each mesh on its day
			// texture.
			EditProduct(s, "1003", p => {
				Dictionary<string, object> ar = (Dictionary<string, object>)p["ar"];
				ar["mode"] = "two_state";
				ar["contactShadowTextureURL2"] = "v2/products/1002/lumo_shadow_lit.png";
			});
			s.Do("wait 6", "link jalrovex://open?jalrovexid=1003", "wait 3", "marker marker01 found", "wait 4");
			string live = Tex(s, "1003/Mesh0"), legs = Tex(s, "1003/Mesh1");
			s.Do("tap ToggleLights", "wait 1");
			Assert.True(AppController.Instance.lightsOn);
			Assert.Equal(live, Tex(s, "1003/Mesh0"));
			Assert.Equal(legs, Tex(s, "1003/Mesh1"));
		}
	}

	[Fact]
	public void ASwatchWithoutATextureOrThatFailsToDownloadStillEndsTheLoading() {
		using (Session s = new Session()) {
			// Without diffuseURL, the first material of model 0 has no texture to load. Loading
			// must still finish, which the existence of Mesh1 shows.
			EditProduct(s, "1001", p => FirstMaterial(p, 0).Remove("diffuseURL"));
			s.Do("wait 6", "tap GoToARScene", "wait 3", "marker marker01 found", "wait 5");
			Assert.NotNull(s.Find("1001/Mesh1"));
		}
		using (Session s = new Session()) {
			// Deleting the served swatch image makes its download fail. The longer wait lets the
			// failure alert appear.
			File.Delete(Path.Combine(s.MediaPath, "v2", "products", "1001", "arden_seat_red_sw.png"));
			s.Do("wait 6", "tap GoToARScene", "wait 3", "marker marker01 found", "wait 8");
			Assert.Contains(Device.Shown, line => line.StartsWith("alert: Download Failed!"));
		}
	}

	[Fact]
	public void AProductWithoutAShadowAfterOneWithAShadowShowsNone() {
		using (Session s = new Session()) {
			// Product 1002 loses its shadow model. After 1001, which has a shadow, switching to
			// 1002 must not carry the old shadow over.
			EditProduct(s, "1002", p => ((Dictionary<string, object>)p["ar"]).Remove("contactShadowModelURL"));
			s.Do("wait 6", "tap GoToARScene", "wait 3", "marker marker01 found", "wait 4");
			Assert.NotNull(s.Find("1001/Shadow"));
			s.Do("tap NextProduct", "wait 4");
			Assert.NotNull(s.Find("1002/Mesh1"));
			Assert.Null(s.Find("1002/Shadow"));
		}
	}

	/// <summary>
	/// Without cloud reco, going back from the first product wraps to the last product in the whole
	/// list, 1004. With cloud reco it wraps only within marker02's products, ending at 1003.
	/// </summary>
	[Theory]
	[InlineData(false, "1004")]
	[InlineData(true, "1003")]
	public void ArrowsWrapAroundTheListOrTheMarkersProducts(bool cloudReco, string last) {
		// The config is edited as text, so the Replace only takes effect when the key appears with
		// exactly this spacing. Otherwise the config stays unchanged.
		using (Session s = new Session(config: json => cloudReco ? json.Replace("\"useCloudReco\": false", "\"useCloudReco\": true") : json)) {
			s.Do("wait 6", "tap GoToARScene", "wait 3", cloudReco ? "cloud marker02" : "marker marker02 found", "wait 4");
			Assert.NotNull(s.Find("1001"));
			s.Do("tap PreviousProduct", "wait 4");
			Assert.NotNull(s.Find(last));
			s.Do("tap NextProduct", "wait 4");
			Assert.NotNull(s.Find("1001"));
		}
	}
}
