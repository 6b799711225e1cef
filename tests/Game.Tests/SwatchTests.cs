// Job 6: swatches, lights and switching products in the AR scene.
using UnityEngine;
using Xunit;

public class SwatchTests {
	static string Tex(Session s, string path) {
		return ((Color32)((Texture2D)s.Find(path).GetComponent<MeshRenderer>().material.mainTexture).GetPixel(0, 0)).ToHex();
	}

	static bool Selected(Session s, string swatch) {
		return s.Find(swatch).transform.Find("Selected").gameObject.activeSelf;
	}

	[Fact]
	public void TappingASwatchChangesTheMeshTextureAndTheSelection() {
		using (Session s = new Session()) {
			s.Do("wait 6", "tap GoToARScene", "wait 3", "marker marker01 found", "wait 4");
			Assert.True(Selected(s, "0_0Swatch"));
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
			s.Do("wait 6", "link jalrovex://open?jalrovexid=1002", "wait 3", "marker marker01 found", "wait 4");
			string day = Tex(s, "1002/Mesh0");
			s.Do("tap ToggleLights", "wait 1");
			Assert.Equal("lightsOn", s.Find("ToggleLights").GetComponent<UISprite>().spriteName);
			Assert.NotEqual(day, Tex(s, "1002/Mesh0"));
			Assert.Equal("Unlit/Transparent", s.Find("1002/Shadow").GetComponent<MeshRenderer>().material.shader.name);
			s.Do("tap ToggleLights", "wait 1");
			Assert.Equal("lightsOff", s.Find("ToggleLights").GetComponent<UISprite>().spriteName);
			Assert.Equal(day, Tex(s, "1002/Mesh0"));
			Assert.Equal("Transparent/Diffuse", s.Find("1002/Shadow").GetComponent<MeshRenderer>().material.shader.name);
			s.Do("tap ToggleLights", "wait 1", "tap NextProduct", "wait 4");
			Assert.NotNull(s.Find("1003"));
			Assert.False(AppController.Instance.lightsOn);
		}
	}

	[Theory]
	[InlineData(false, "1004")]
	[InlineData(true, "1003")]
	public void ArrowsWrapAroundTheListOrTheMarkersProducts(bool cloudReco, string last) {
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
