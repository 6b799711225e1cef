// Job 11: the info overlay and the status panel's navigation button.
using UnityEngine;
using Xunit;

public class InfoTests {
	const string Found = "marker marker01 found";

	[Fact]
	public void InfoShowsTheButtonLabelsAndHidesTheStatusOverlayThenRestoresIt() {
		using (Session s = new Session()) {
			// The 8 s wait lets product 1001 load before Info is tapped. Info shows the button
			// captions and hides the status header, brand logo and navigation button; a second tap
			// restores them.
			s.Do("wait 6", "tap GoToARScene", "wait 3", Found, "wait 8", "tap InfoButton");
			Assert.Equal("Buy the product", s.Find("AddToCart/Info/Label").GetComponent<UILabel>().text);
			Assert.NotNull(s.Find("ContentPanel/AR/InfoBG"));
			Assert.NotNull(s.Find("ActionsPanel/AR/GoToHelp"));
			Assert.Equal("", s.Find("StatusPanel/AR/HeaderText").GetComponent<UILabel>().text);
			Assert.Null(s.Find("StatusPanel/AR/BrandLogo"));
			Assert.Null(s.Find("OpenNaviButton/Button"));

			s.Do("tap InfoButton");
			Assert.Null(s.Find("AddToCart/Info"));
			Assert.Null(s.Find("ContentPanel/AR/InfoBG"));
			Assert.Equal("ARDEN CHAIR", s.Find("StatusPanel/AR/HeaderText").GetComponent<UILabel>().text);
			Assert.NotNull(s.Find("StatusPanel/AR/BrandLogo"));
			Assert.NotNull(s.Find("OpenNaviButton/Button"));
		}
	}

	[Theory]
	[InlineData("true", "true", "nav_arrow", "SDDiscoverScene")]
	[InlineData("false", "true", "nav_arrow", "SDStartScene")]
	[InlineData("false", "false", "X", "SDARScene")]
	public void TheNavigationButtonFollowsTheMenuAndStartScreenSettings(string menu, string start, string sprite, string scene) {
		// Both settings are switched by an exact text replace of their default true values. Menu
		// on leads to the Discover scene; menu off with the start screen on leads to the start
		// scene; both off gives an "X" button that stays in the AR scene.
		using (Session s = new Session(config: json => json.Replace("\"hasProductMenu\": true", "\"hasProductMenu\": " + menu).Replace("\"hasStartScreen\": true", "\"hasStartScreen\": " + start))) {
			s.Do("wait 6", "tap GoToARScene", "wait 3");
			// Only the row with both settings off has no navigation button before a marker is
			// found.
			Assert.Equal(sprite == "X", s.Find("OpenNaviButton/Button") == null);
			s.Do(Found, "wait 8");
			Assert.Equal(sprite, s.Find("OpenNaviButton/Button").GetComponent<UISprite>().spriteName);
			s.Do("tap OpenNaviButton/Button", "wait 0.5");
			Assert.Equal(scene, Application.loadedLevelName);
			// In the "X" row, the tap removes the button again and clears the header, without a
			// scene change.
			if (sprite == "X") {
				Assert.Null(s.Find("OpenNaviButton/Button"));
				Assert.Equal("", s.Find("StatusPanel/AR/HeaderText").GetComponent<UILabel>().text);
			}
		}
	}
}
