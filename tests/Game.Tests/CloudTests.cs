// Job 7: cloud recognition, trial markers and Scan (scan mode: a config with useCloudReco).
using UnityEngine;
using Xunit;

public class CloudTests {
	/// <summary>
	/// A cloud result with this target name opens the trial ID popup instead of placing a product,
	/// as the trial test shows.
	/// </summary>
	const string TrialMarker = "8a24fe11943f4d27a8a9a6d056e4170c";

	/// <summary>
	/// The config edits match exact text in the sample config. With scanButton, the product menu
	/// and the start screen are both turned off, which gives the AR scene the navigation button
	/// that the Scan test taps.
	/// </summary>
	static Session ScanMode(bool scanButton = false) {
		Session s = new Session(config: json => {
			json = json.Replace("\"useCloudReco\": false", "\"useCloudReco\": true");
			return scanButton ? json.Replace("\"hasProductMenu\": true", "\"hasProductMenu\": false").Replace("\"hasStartScreen\": true", "\"hasStartScreen\": false") : json;
		});
		return s.Do("wait 6", "tap GoToARScene", "wait 3");
	}

	static bool Scanning(Session s) {
		// Scanning state is read from the CloudRecoEnabled flag on the instantiated CloudReco
		// object.
		return s.Find("CloudReco(Clone)").GetComponent<CloudRecoBehaviour>().CloudRecoEnabled;
	}

	[Fact]
	public void ACloudResultPlacesTheMarkersProductOnANewTargetOfItsSize() {
		using (Session s = ScanMode()) {
			// In scan mode the fixed marker target is disabled, so only cloud results can place
			// products.
			Assert.False(s.Find("ImageTarget").GetComponent<ImageTargetBehaviour>().enabled);
			// A result whose name matches no marker places no target and leaves scanning on.
			s.Do("cloud nosuch 2", "wait 1");
			Assert.Null(s.Find("CloudImageTarget(Clone)"));
			Assert.True(Scanning(s));
			// The last number of the command is the target size, and it becomes the uniform scale:
			// 2 gives (2,2,2). The target is tracked at once, the product and its arrows appear,
			// and scanning stops.
			s.Do("cloud marker02 2", "wait 6");
			GameObject target = s.Find("CloudImageTarget(Clone)");
			Assert.Equal(new Vector3(2, 2, 2), target.transform.localScale);
			Assert.Equal(TrackableBehaviour.Status.TRACKED, target.GetComponent<ImageTargetBehaviour>().CurrentStatus);
			Assert.NotNull(s.Find("1001/Mesh0"));
			Assert.NotNull(s.Find("ContentPanel/AR/ProductArrows"));
			Assert.False(Scanning(s));
		}
	}

	[Fact]
	public void TheTrialPopupRefusesAWrongIdAndLoadsTheProductOfARightOne() {
		using (Session s = ScanMode()) {
			s.Do("cloud " + TrialMarker + " 1", "wait 1", "type 99", "wait 0.5");
			// Four character labels show the typed ID, with "_" in each empty slot, so "99" shows
			// as "99__". The later "100234" shows only "1002", and that is the ID that loads
			// product 1002.
			Assert.Equal("99__", Labels(s));
			s.Do("tap ApplyTrialID", "wait 0.5");
			Assert.Equal("Invalid ID!", s.Find("AR/TrialID/Error").GetComponent<UILabel>().text);
			Assert.Null(s.Find("1002"));
			s.Do("type 100234", "wait 0.5");
			Assert.Equal("1002", Labels(s));
			s.Do("tap ApplyTrialID", "wait 6");
			Assert.Null(s.Find("AR/TrialID"));
			Assert.NotNull(s.Find("1002/Mesh0"));
		}
	}

	/// <summary>
	/// Joins the texts of Char1 to Char4 in order.
	/// </summary>
	static string Labels(Session s) {
		string text = "";
		for (int i = 1; i <= 4; i++) text += s.Find("AR/TrialID/Char" + i).GetComponent<UILabel>().text;
		return text;
	}

	[Fact]
	public void ScanLosesTheTargetAtOnceAndScansAgainASecondLater() {
		using (Session s = ScanMode(scanButton: true)) {
			s.Do("cloud marker01 1", "wait 6");
			// The scale is set to 3 so that the next assertion can prove the navigation tap resets
			// it to 1 along with the product and the track target.
			AssetController.Instance.currentAssetScale = 3;
			s.Do("tap OpenNaviButton/Button");
			Assert.Null(s.Find("1001"));
			Assert.Null(AssetController.Instance.currentTrackTarget);
			Assert.Equal(1f, AssetController.Instance.currentAssetScale);
			// A result arriving 0.5 s after the loss places nothing. After 1.1 s in all, scanning
			// has resumed and cloud03 places product 1004.
			s.Do("cloud marker01 1", "wait 0.5");
			Assert.Null(s.Find("CloudImageTarget(Clone)"));
			s.Do("wait 0.6", "cloud cloud03 1", "wait 6");
			Assert.NotNull(s.Find("1004/Mesh0"));
		}
	}
}
