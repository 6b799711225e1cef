// Job 5: handling the product by touch (TouchInputController) on marker01. The ARCamera of
// SDARScene stands at (0,150,-200) looking at the marker, so the middle of the 768x1024 screen
// (384,512) lies on the product.
using System.Reflection;
using UnityEngine;
using Vectrosity;
using Xunit;

public class TouchTests {
	static Session OnMarker() {
		return new Session().Do("wait 6", "tap GoToARScene", "wait 3", "marker marker01 found", "wait 8");
	}

	static Transform Mesh(Session s) { return s.Find("1001/Mesh0").transform; }

	// Where the ground plane (its top at y 0.5) lies under a screen point.
	static Vector3 Ground(float x, float y) {
		Ray ray = GameObject.Find("ARCamera").GetComponent<Camera>().ScreenPointToRay(new Vector3(x, y, 0));
		return ray.origin + ray.direction * ((0.5f - ray.origin.y) / ray.direction.y);
	}

	[Fact]
	public void ADragSidewaysOnTheProductTurnsIt() {
		using (Session s = OnMarker()) {
			s.Do("touch began 384 512", "touch moved 404 512", "touch moved 434 512", "touch ended 434 512");
			Assert.Equal(165f, Mesh(s).localEulerAngles.y, 2);
			Assert.Contains(Device.Shown, l => l.Contains("ProductRotatedInARView"));
		}
	}

	[Fact]
	public void LiftingSelectsAndDraggingMovesTheProductKeepingTheGrabOffset() {
		using (Session s = OnMarker()) {
			s.Do("touch began 384 512", "touch moved 385 520", "touch moved 386 528", "touch moved 386 536", "touch stationary 386 536");
			Assert.True(TouchInputController.Instance.productSelected);
			Assert.InRange(Mesh(s).position.y, 3f, 7f);
			Assert.Contains("line: 5 points #FF0000FF", Device.Shown);
			VectorLine box = (VectorLine)typeof(ViewController).GetField("positionalHelperBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ViewController.Instance);
			Vector3 corner = box.points3[0];
			s.Do("touch moved 300 450", "touch stationary 300 450");
			Vector3 moved = Ground(300, 450) - Ground(386, 536);
			Assert.Equal(moved.x, Mesh(s).position.x, 1);
			Assert.Equal(moved.z, Mesh(s).position.z, 1);
			Assert.Equal(corner.x + moved.x, box.points3[0].x, 1);
			Assert.Equal(corner.z + moved.z, box.points3[0].z, 1);
			s.Do("touch ended 300 450", "wait 0.1");
			Assert.False(TouchInputController.Instance.productSelected);
			Assert.Equal(0f, Mesh(s).position.y);
			Assert.Equal("line: removed", Device.Shown[Device.Shown.Count - 1]);
			Assert.NotNull(s.Find("ResetProductTransform"));
		}
	}

	// The ray from (384,885) passes the swatch button at (0,100,0) on the UI layer before it meets the
	// ground: the dragged product still follows the ground.
	[Fact]
	public void ADraggedProductFollowsTheGroundPastAButtonOnTheUILayer() {
		using (Session s = OnMarker()) {
			s.Do("touch began 384 512", "touch moved 385 520", "touch moved 386 528", "touch moved 386 536", "touch moved 384 885", "touch stationary 384 885");
			Assert.Equal((Ground(384, 885) - Ground(386, 536)).z, Mesh(s).position.z, 1);
		}
	}

	[Fact]
	public void APinchScalesTheProductAndANewPinchFoldsItIntoTheBaseScale() {
		using (Session s = OnMarker()) {
			s.Do("touch began 284 512 484 512", "touch moved 234 512 534 512", "touch ended 234 512 534 512");
			Assert.Equal(1.5f, AssetController.Instance.currentAssetScale, 3);
			Assert.Equal(1.5f, Mesh(s).localScale.x, 3);
			s.Do("touch began 284 512 484 512", "touch moved 234 512 534 512");
			Assert.Equal(1.5f, AssetController.Instance.currentBaseScale, 3);
			Assert.Equal(2.25f, Mesh(s).localScale.x, 3);
		}
	}
}
