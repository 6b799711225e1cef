// Job 1 and 2: launch, first download, the config action, and the disk cache.
using System.IO;
using UnityEngine;
using Xunit;

public class LaunchTests {
	[Fact]
	public void FirstStartDownloadsConfigAndProductsAndOpensTheStartPage() {
		using (Session s = new Session()) {
			s.Do("wait 10");
			Assert.Equal("SDStartScene", Application.loadedLevelName);
			Assert.True(File.Exists(Path.Combine(s.DataPath, "layout", "index.html")));
			Assert.True(File.Exists(Path.Combine(s.DataPath, "layout", "data", "products", "1001.json")));
			Assert.Contains("/layout/index.html#/online/startpage?firsttime=true", s.Screen());
		}
	}
}
