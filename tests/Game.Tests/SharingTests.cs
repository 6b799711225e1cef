// Job 9: screenshot and sharing.
using System.IO;
using UnityEngine;
using Xunit;

public class SharingTests {
	/// <summary>
	/// Builds a fresh session that goes from launch through finding marker01, taking a photo and
	/// opening the share composer. Each wait gives the previous step time to finish before the next
	/// tap. The caller owns the returned session and must dispose it.
	/// </summary>
	static Session PhotoInComposer() {
		Session s = new Session();
		s.Do("wait 6", "tap GoToARScene", "wait 3", "marker marker01 found", "wait 8", "tap TakePhoto", "wait 1", "tap OpenShareComposer", "wait 1");
		return s;
	}

	/// <summary>
	/// The path is relative to the composer's Typing panel, so "TwitterButton" resolves to
	/// ContentPanel/AR/ShareComposer/Typing/TwitterButton.
	/// </summary>
	static UISprite Sprite(Session s, string path) {
		return s.Find("ContentPanel/AR/ShareComposer/Typing/" + path).GetComponent<UISprite>();
	}

	[Fact]
	public void PhotoIsTakenAndSharedToALoggedInNetworkWithTheProductNameFilledIn() {
		using (Session s = PhotoInComposer()) {
			string saved = Device.Shown.Find(l => l.StartsWith("gallery: Jalrovex"));
			// The saved file path follows the " | " separator, so adding 3 skips the separator's
			// three characters. If no gallery line was shown, saved is null and this line throws.
			string file = saved.Substring(saved.IndexOf(" | ") + 3);
			Assert.Equal(s.DataPath, Path.GetDirectoryName(file));
			// The range [0..4] takes bytes 0 to 3, which must match the start of the PNG
			// signature. This shows the photo was written as a PNG file.
			Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(file)[0..4]);
			Assert.Null(s.Find("ARCamera"));
			Assert.StartsWith("The Arden Chair in my room", s.Find("TextArea/Text").GetComponent<UILabel>().text);

			// The label reads "Logging in..." straight after the tap. Half a second later the
			// button shows its enabled sprite, meaning the network is logged in.
			s.Do("tap TwitterButton");
			Assert.Equal("Logging in...", s.Find("TwitterButton/Label").GetComponent<UILabel>().text);
			s.Do("wait 0.5");
			Assert.Equal("buttonTwitterEnabled", Sprite(s, "TwitterButton").spriteName);

			s.Do("tap TextArea", "type Look at this", "tap SendButton", "wait 3");
			// The post carries the typed words followed by the product link. Facebook was never
			// tapped, so nothing must be posted there, and sending closes the composer.
			Assert.Contains("twitter: post \"Look at this https://shop.example/arden\" image", string.Join("\n", Device.Shown));
			Assert.DoesNotContain("facebook: post", string.Join("\n", Device.Shown));
			Assert.Null(s.Find("ShareComposer"));
		}
	}

	[Fact]
	public void TheComposerOpenedAgainForTheNextProductFillsInItsName() {
		using (Session s = PhotoInComposer()) {
			// Closing everything, moving to the next product and photographing again must refill
			// the caption for the new product rather than keep the first one.
			s.Do("tap CancelShare", "wait 1", "tap ClosePhoto", "wait 1", "tap NextProduct", "wait 4", "tap TakePhoto", "wait 1", "tap OpenShareComposer", "wait 1");
			Assert.Equal("The Lumo Lamp in my room, seen with Jalrovex: https://shop.example/lumo", s.Find("TextArea/Text").GetComponent<UILabel>().text);
		}
	}

	[Fact]
	public void AFailedLoginTurnsTheNetworkOff() {
		using (Session s = PhotoInComposer()) {
			// Blanking the Android app id makes the Facebook login fail.
			s.Find("FacebookSNSAgent").GetComponent<FacebookSNSAgent>().appIdAndroid = "";
			s.Do("tap FBButton", "wait 0.5");
			// After the failed login the button falls back to its plain sprite and label. Sending
			// then posts nothing to Facebook.
			Assert.Equal("buttonFacebook", Sprite(s, "FBButton").spriteName);
			Assert.Equal("Facebook", s.Find("FBButton/Label").GetComponent<UILabel>().text);
			s.Do("tap SendButton", "wait 3");
			Assert.DoesNotContain("facebook: post", string.Join("\n", Device.Shown));
		}
	}
}
