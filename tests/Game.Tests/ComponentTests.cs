// Job 13: the small components: the loader spinner, the panel loader fade, the menu scene's loader.
using UnityEngine;
using Xunit;

public class ComponentTests {
	[Fact]
	public void MenuSceneLoaderShowsItsChildrenAfterFourSeconds() {
		using (Session s = new Session()) {
			// After 3.8 s in the Discover scene the loader's children are still absent. By 4.1 s
			// both the spinner and the text are shown.
			s.Do("wait 8", "tap GoToDiscoverScene", "wait 3.8");
			Assert.Null(s.Find("DiscoverSceneLoader/Loader"));
			Assert.Null(s.Find("DiscoverSceneLoader/LoadingText"));
			s.Do("wait 0.3");
			Assert.NotNull(s.Find("DiscoverSceneLoader/Loader"));
			Assert.NotNull(s.Find("DiscoverSceneLoader/LoadingText"));
		}
	}

	[Fact]
	public void LoaderArcShrinksTowards360ThenGrowsFromZeroAt400DegreesASecond() {
		using (Session s = new Session()) {
			s.Do("wait 8");
			GameObject spinner = new GameObject("Spinner");
			BuildCircleMesh circle = spinner.AddComponent<BuildCircleMesh>();
			// The Loader drives the arc on a bare object, so it is checked outside any panel.
			spinner.AddComponent<Loader>().circle = circle;
			s.Do("wait 0.5");
			// startAngle rises at 400 degrees per second, so after 0.5 s it is 200 while endAngle
			// stays at 360.
			Assert.Equal(200f, circle.startAngle, 0);
			Assert.Equal(360f, circle.endAngle);
			Vector3 first = spinner.GetComponent<MeshFilter>().mesh.vertices[0];
			// The first vertex lies at (sin, cos) of startAngle, so angles are measured clockwise
			// from +y.
			Assert.Equal(Mathf.Sin(circle.startAngle * Mathf.Deg2Rad), first.x, 3);
			Assert.Equal(Mathf.Cos(circle.startAngle * Mathf.Deg2Rad), first.y, 3);
			s.Do("wait 0.5");
			// startAngle reaches 360 after 0.9 s and resets to 0, and from then endAngle grows
			// from zero: about 0.1 s × 400 = 40 degrees by now, within 1 to 60.
			Assert.Equal(0f, circle.startAngle);
			Assert.InRange(circle.endAngle, 1f, 60f);
		}
	}

	[Fact]
	public void PanelLoaderFadesTo075AndACallDuringTheFadeReplaysItBack() {
		using (Session s = new Session()) {
			s.Do("wait 8");
			SDGUIPanelController panel = ViewController.Instance.contentCtrl;
			GameObject loading = panel.transform.Find("Loading").gameObject;
			UISprite background = loading.transform.Find("Background").GetComponent<UISprite>();
			panel.SetLoader(true);
			s.Do("wait 0.3");
			// A second SetLoader(true) arrives 0.3 s into the fade. The fade still peaks between
			// 0.75 and 0.8 and then falls back, and the label's alpha tracks the background's
			// alpha at every sample.
			panel.SetLoader(true);
			float peak = 0f;
			for (int i = 0; i < 20; i++) {
				s.Do("wait 0.03");
				peak = Mathf.Max(peak, background.alpha);
				Assert.Equal(background.alpha, loading.transform.Find("Label").GetComponent<UILabel>().alpha);
			}
			Assert.InRange(peak, 0.75f, 0.8f);
			Assert.True(background.alpha < peak);
			// A further second after the samples, the Loading object has been deactivated.
			s.Do("wait 1");
			Assert.False(loading.activeSelf);
		}
	}
}
