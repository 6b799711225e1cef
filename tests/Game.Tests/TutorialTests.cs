// Job 10: the forced tutorial's stages, saved in PlayerPrefs TutorialStage, and resuming a saved one.
using UnityEngine;
using Xunit;

public class TutorialTests {
	/// <summary>
	/// Switches the forced tutorial on by rewriting the config text, and passes options through,
	/// for example preset prefs.
	/// </summary>
	static Session Forced(Player.Options options = null) {
		return new Session(config: json => json.Replace("\"useForcedTutorial\": false", "\"useForcedTutorial\": true"), options: options);
	}

	/// <summary>
	/// Checks both the stage saved in PlayerPrefs and the tutorial label. Stages 2 and 6 expect an
	/// empty label because their own start and end panels are shown instead.
	/// </summary>
	static void AtStage(Session s, int stage, string text) {
		Assert.Equal(stage, PlayerPrefs.GetInt("TutorialStage"));
		Assert.Equal(text, s.Find("Tutorial/Label").GetComponent<UILabel>().text);
	}

	[Fact]
	public void ForcedStagesRunFromScanMarkerToFinished() {
		using (Session s = Forced()) {
			s.Do("wait 6", "tap GoToARScene", "wait 3");
			AtStage(s, 1, "Place the marker page on the floor and point the camera at it.");
			// The gestures unlock one by one: rotation is off at stage 1 and on from stage 4,
			// movement stays off at stage 4, and scaling is on at stage 6.
			Assert.False(AppController.Instance.useProductRotation);
			s.Do("marker marker01 found", "wait 5");
			AtStage(s, 2, "");
			Assert.Contains("TitleLabel [label \"Welcome!\"", s.Screen("Tutorial/Start"));
			Assert.Null(s.Find("TakePhoto"));
			s.Do("tap CloseTutorialStart", "wait 2");
			AtStage(s, 3, "Walk around to see the product from every side.");
			s.Do("wait 6");
			AtStage(s, 4, "Drag sideways to turn the product.");
			Assert.True(AppController.Instance.useProductRotation);
			Assert.False(AppController.Instance.useProductMovement);
			// A 20-pixel drag sideways on the product completes the turning stage.
			s.Do("touch began 384 512", "touch moved 364 512", "touch ended 364 512", "wait 2");
			AtStage(s, 5, "Hold the product and drag to move it.");
			// Short drags first lift the product, and the long drag then moves it, which completes
			// the moving stage.
			s.Do("touch began 384 512", "touch moved 384 522", "touch moved 384 532", "touch moved 300 600", "touch ended 300 600", "wait 3");
			AtStage(s, 6, "");
			Assert.True(AppController.Instance.useProductScaling);
			Assert.NotNull(s.Find("TakePhoto"));
			s.Do("tap CloseTutorialEnd");
			Assert.Null(s.Find("Tutorial/End"));
		}
	}

	[Fact]
	public void ASavedStageResumesAfterARestart() {
		Player.Options options = new Player.Options();
		// The stage is preset as a string as if a previous run had saved it. Resuming skips the
		// start panel and keeps the gestures as stage 4 expects.
		options.prefs["TutorialStage"] = "4";
		using (Session s = Forced(options)) {
			s.Do("wait 6", "tap GoToARScene", "wait 3", "marker marker01 found", "wait 5");
			Assert.Null(s.Find("Tutorial/Start"));
			AtStage(s, 4, "Drag sideways to turn the product.");
			Assert.False(AppController.Instance.useProductMovement);
			s.Do("touch began 384 512", "touch moved 364 512", "touch ended 364 512", "wait 2");
			AtStage(s, 5, "Hold the product and drag to move it.");
		}
	}
}
