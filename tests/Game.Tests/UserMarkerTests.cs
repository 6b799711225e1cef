// Job 8: the user-defined marker (browse mode with useDynamicMarker, the sample config).
using UnityEngine;
using Xunit;

public class UserMarkerTests {
	[Fact]
	public void TheCameraButtonBuildsATrackedTargetWithTheProductAtScaleTwo() {
		using (Session s = new Session()) {
			// After the quality step, the focus text asks for a user marker and the camera button
			// turns green, from 100/255, 1 and 100/255.
			s.Do("wait 6", "tap GoToARScene", "wait 3", "quality high", "wait 0.2");
			Assert.Equal("CREATE YOUR OWN MARKER", s.Find("AR/Focus/FindMarkerText").GetComponent<UILabel>().text);
			Assert.Equal(new Color(100 / 255f, 1, 100 / 255f), s.Find("AR/CameraButton/Button").GetComponent<UISprite>().color);
			// Tapping the camera button must create a tracked UserDefinedImageTarget clone. That
			// clone's trackable has to be in the dynamic marker data set, and the product is shown
			// at scale 2 on each axis.
			s.Do("tap AR/CameraButton/Button", "wait 6");
			ImageTargetBehaviour target = s.Find("UserDefinedImageTarget(Clone)").GetComponent<ImageTargetBehaviour>();
			Assert.Equal(TrackableBehaviour.Status.TRACKED, target.CurrentStatus);
			Assert.True(AppController.Instance.dynamicMarkerDataSet.Contains(target.Trackable));
			Assert.Equal(new Vector3(2, 2, 2), s.Find("1001/Mesh0").transform.localScale);
		}
	}
}
