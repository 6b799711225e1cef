// Job 4: the AR scene, a marker found and the product built on it; the one-second loss rule.
using UnityEngine;
using Xunit;

public class ARTests {
	/// <summary>
	/// The served config is edited by an exact text match, so the sample config must contain
	/// "useDynamicMarker": true with that spacing, or the replace changes nothing. The script waits
	/// 6 s for the launch and 3 s for the AR scene, then reports marker01 and allows 5 s for
	/// product 1001 to be built on it.
	/// </summary>
	static Session OnMarker() {
		Session s = new Session(config: json => json.Replace("\"useDynamicMarker\": true", "\"useDynamicMarker\": false"));
		s.Do("wait 6", "tap GoToARScene", "wait 3", "marker marker01 found", "wait 5");
		return s;
	}

	[Fact]
	public void MarkerFoundBuildsTheProductWithItsTexturesAndShowsItsName() {
		using (Session s = OnMarker()) {
			Assert.NotNull(s.Find("1001").GetComponent<MarkerFollower>());
			string screen = s.Screen();
			Assert.Contains("Mesh0 [tex=8x8 #C82828FF]", screen);
			Assert.Contains("Mesh1 [tex=8x8 #966432FF]", screen);
			Assert.Contains("HeaderText [label \"ARDEN CHAIR\"", screen);
		}
	}

	[Fact]
	public void SpinProductTurnsTheProductByTheGivenDelta() {
		using (Session s = OnMarker()) {
			float before = s.Find("1001/Mesh0").transform.localEulerAngles.y;
			// A delta of 3 must visibly change Mesh0's local y angle within half a second.
			AssetController.Instance.SpinProduct(3f);
			s.Do("wait 0.5");
			Assert.NotEqual(before, s.Find("1001/Mesh0").transform.localEulerAngles.y);
		}
	}

	[Fact]
	public void ALossUntracksOnlyAfterOneSecond() {
		using (Session s = OnMarker()) {
			GameObject product = s.Find("1001");
			// A loss lasting only 0.5 s before the marker is found again must keep the same
			// product object, leave it unhidden and keep the photo button.
			s.Do("marker marker01 lost", "wait 0.5", "marker marker01 found", "wait 1");
			Assert.True(product != null, "the product was not kept");
			Assert.DoesNotContain("hidden", s.Screen("1001"));
			Assert.NotNull(s.Find("TakePhoto"));
			// A loss lasting 1.2 s, which is past the one-second rule, removes the product and the
			// photo button and brings back the find-marker prompt.
			s.Do("marker marker01 lost", "wait 1.2");
			Assert.Null(s.Find("1001"));
			Assert.Null(s.Find("TakePhoto"));
			Assert.Contains("FindMarkerText [label \"POINT THE CAMERA AT A MARKER PAGE\"", s.Screen("Focus"));
		}
	}
}
