// Job 3: web screens and page callbacks (start page, queued actions, saveFile).
using System.IO;
using UnityEngine;
using Xunit;

public class WebTests {
	[Fact]
	public void StartPageThenQueuedVisualizeProductOpensTheARSceneWithThatProduct() {
		using (Session s = new Session()) {
			// After 8 seconds the start page is shown with firsttime=true.
			s.Do("wait 8");
			Assert.Contains("/layout/index.html#/online/startpage?firsttime=true shown", s.Screen());
			// The page reports webviewopened before the action arrives. The action opens the AR
			// scene on product 1002 outside scan mode and keeps "lamps" as the parent menu.
			s.Do("page webviewopened", "js {\"action\":\"visualizeProduct\",\"product\":{\"id\":\"1002\"},\"parentMenu\":\"lamps\"}", "wait 3");
			Assert.Equal("SDARScene", Application.loadedLevelName);
			Assert.Equal("1002", AssetController.Instance.GetCurrentProductID());
			Assert.False(AppController.Instance.scanMode);
			Assert.Equal("lamps", NetworkController.parentMenu);
			Assert.Contains(Device.Shown, l => l.Contains("VisualizeProductFromCatalog") && l.Contains("Lumo Lamp"));
		}
	}

	[Fact]
	public void SaveFileRefusesANameOutsideLayoutData() {
		using (Session s = new Session()) {
			// The first file lands under layout/data and sets lastPath. The second name's "../"
			// would reach layout itself, so that file must not be written.
			s.Do("wait 8", "page webviewopened",
				"js {\"action\":\"saveFile\",\"filename\":\"state.json\",\"content\":{\"lastPath\":\"/menu/lamps\"}}",
				"js {\"action\":\"saveFile\",\"filename\":\"../outside.json\",\"content\":{\"lastPath\":\"/x\"}}", "wait 1");
			Assert.True(File.Exists(Path.Combine(s.DataPath, "layout", "data", "state.json")));
			Assert.False(File.Exists(Path.Combine(s.DataPath, "layout", "outside.json")));
			Assert.Equal("/menu/lamps", NetworkController.Instance.lastPath);
		}
	}
}
