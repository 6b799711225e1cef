// Job 12: the 3D viewer scene (SD3DViewer) and the material editor.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class ViewerTests {
	[Fact]
	public void ViewerDownloadsThePagesProductsAndItsCameraOrbitsAtDistance100() {
		// srcValue hands the viewer the products URL. It writes each product to
		// layout/data/products/<id>.json and then moves on to SDARScene.
		UnityEngine.Player.Options page = new UnityEngine.Player.Options { srcValue = "products=https://media.example/v2/live/Jalrovex/1.0/products.json" };
		using (Session s = new Session("SD3DViewer", options: page)) {
			s.Do("wait 1");
			Assert.True(File.Exists(Path.Combine(s.DataPath, "layout", "data", "products", "1003.json")));
			Assert.Equal("SDARScene", Application.loadedLevelName);   // then the action, "ar" without a config
		}
		// Offline the viewer stays: its camera orbits the origin as a finger drags.
		using (Session s = new Session("SD3DViewer", options: new UnityEngine.Player.Options { offline = true })) {
			// Offline nothing is downloaded and the viewer scene stays loaded. A 40-pixel drag to
			// the right must leave the camera 100 units from the origin at yaw 10 and pitch 30.
			s.Do("wait 0.5", "touch began 300 500", "touch moved 340 500", "touch ended 340 500");
			Transform camera = s.Find("WebPlayerCamera").transform;
			Assert.Equal(100f, camera.position.magnitude, 2);
			Assert.Equal(10f, camera.eulerAngles.y, 2);
			Assert.Equal(30f, camera.eulerAngles.x, 2);
		}
	}

	[Fact]
	public void EditorTakesAMaterialWritesAMovedSliderAndSavesTheJsonForThePage() {
		using (Session s = new Session("SD3DViewer", options: new UnityEngine.Player.Options { offline = true })) {
			s.Do("wait 0.5");
			// Offline nothing fills the product list, so it is loaded here by hand from the served
			// file before switching products.
			foreach (object product in (IList)MiniJSON.Json.Deserialize(File.ReadAllText(Path.Combine(s.MediaPath, "v2", "live", "Jalrovex", "1.0", "products.json"))))
				AssetController.Instance.productList.Add((Dictionary<string, object>)product);
			AssetController.Instance.ChangeProductByID("1003", true);   // the table with a live material
			// The material is built here with the properties the editor reads. SetValuesToSliders
			// then loads it, and later slider moves write back into this same material.
			Material material = new Material((Shader)null);
			material.SetColor("_Color", new Color(0.8f, 0.4f, 0.2f, 1f));
			material.SetColor("_SpecColor", Color.white);
			material.SetFloat("_SpecInt", 5f);
			material.SetFloat("_Shininess", 5f);
			material.SetFloat("_Fresnel", 0.3f);
			EditorController.Instance.SetValuesToSliders(material);
			s.Do("tap ToggleSliders");
			// With the SpecIntensity slider at 0.9, _SpecInt becomes 9. With the DiffuseColor
			// slider at 0.5, _Color becomes (0.2, 0.8, 0.8).
			s.Find("SpecIntensity/SliderBG").GetComponent<UISlider>().value = 0.9f;
			s.Find("DiffuseColor/SliderBG").GetComponent<UISlider>().value = 0.5f;
			s.Do("wait 0.1");
			Assert.Equal(9f, material.GetFloat("_SpecInt"), 3);
			Assert.Equal(new Color(0.2f, 0.8f, 0.8f, 1f), material.GetColor("_Color"));
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("fi-FI");   // a decimal comma
			// The finally block restores the culture even if saving throws. Under a decimal comma,
			// the saved numbers must still use dots, so fresnel is written as "0.3".
			try { s.Do("tap SaveChanges"); } finally { CultureInfo.CurrentCulture = culture; }
			string call = Device.Shown.Find(line => line.StartsWith("ExternalCall ProductJsonChanged("));
			// Colours are saved as 0 to 255 channels: 0.2 × 255 = 51 and 0.8 × 255 = 204.
			Assert.Contains("\"diffuseColor\":\"51,204,204,255\"", call);
			Assert.Contains("\"specularIntensity\":\"9\"", call);
			Assert.Contains("\"specularSharpness\":\"5\"", call);
			Assert.Contains("\"fresnelStrength\":\"0.3\"", call);
			// Saving removes the SaveChanges button.
			Assert.Null(s.Find("SaveChanges"));
		}
	}

	[Fact]
	public void EditorTakesABlackMaterialAndLeavesItBlack() {
		using (Session s = new Session("SD3DViewer", options: new UnityEngine.Player.Options { offline = true })) {
			s.Do("wait 0.5");
			Material material = new Material((Shader)null);
			// A black material must stay black after the sliders are set from it and a frame has
			// passed.
			material.SetColor("_Color", Color.black);
			material.SetColor("_SpecColor", Color.white);
			EditorController.Instance.SetValuesToSliders(material);
			s.Do("wait 0.1");
			Assert.Equal(Color.black, material.GetColor("_Color"));
		}
	}
}
