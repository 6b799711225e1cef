// Job 1 and 2: launch, first download, the config action, and the disk cache.
using System.IO;
using UnityEngine;
using Xunit;

public class LaunchTests {
	[Fact]
	public void FirstStartDownloadsConfigAndProductsAndOpensTheStartPage() {
		using (Session s = new Session()) {
			// With a fresh data folder, after 10 s the start scene is shown, the layout has been
			// unpacked into the data folder, the product JSON has been saved, and the page is
			// opened with firsttime=true.
			s.Do("wait 10");
			Assert.Equal("SDStartScene", Application.loadedLevelName);
			Assert.True(File.Exists(Path.Combine(s.DataPath, "layout", "index.html")));
			Assert.True(File.Exists(Path.Combine(s.DataPath, "layout", "data", "products", "1001.json")));
			Assert.Contains("/layout/index.html#/online/startpage?firsttime=true", s.Screen());
		}
	}

	[Fact]
	public void SecondStartGets304AndTakesConfigAndLayoutFromTheCache() {
		using (Session s = new Session()) {
			s.Do("wait 8");
			// Deleting the local index.html and also the server's layout.zip means the second
			// start can only restore the layout from the disk cache.
			File.Delete(Path.Combine(s.DataPath, "layout", "index.html"));
			File.Delete(Path.Combine(s.MediaPath, "v2", "live", "Jalrovex", "1.0", "layout.zip"));
			s.Restart();
			s.Do("wait 8");
			Assert.False(AssetController.Instance.saveConfig); // cleared only by a 304
			Assert.Equal("SDStartScene", Application.loadedLevelName);
			Assert.True(File.Exists(Path.Combine(s.DataPath, "layout", "index.html")));
		}
	}

	[Fact]
	public void AStartThatClearsTheCacheDownloadsTheConfigAgain() {
		using (Session s = new Session()) {
			s.Do("wait 8");
			// The cacheClear preference set to "1" makes the restart drop the cache, so the config
			// request has nothing to revalidate and gets a full reply.
			UnityEngine.Player.Options options = new UnityEngine.Player.Options();
			options.prefs["cacheClear"] = "1";
			s.Restart(options: options);
			s.Do("wait 8");
			Assert.True(AssetController.Instance.saveConfig); // a 200, not a 304 with nothing cached
			Assert.Equal("SDStartScene", Application.loadedLevelName);
		}
	}

	[Fact]
	public void OfflineModeShowsItsAlertAndKeepsOnlyProductsCachedByName() {
		using (Session s = new Session()) {
			// The first run viewed marker01, which caches product 1001. The offline restart must
			// show the offline alert and keep only that cached product in the list.
			s.Do("wait 8", "tap GoToARScene", "wait 3", "marker marker01 found", "wait 8");
			s.Restart(options: new UnityEngine.Player.Options { offline = true });
			s.Do("wait 8");
			Assert.Contains(Device.Shown, line => line.StartsWith("alert: Offline mode"));
			Assert.Equal("SDStartScene", Application.loadedLevelName);
			Assert.Equal("1001", Assert.Single(AssetController.Instance.productList)["id"].ToString());
		}
	}

	[Fact]
	public void AMissingProductsFileEndsTheLaunchWithDownloadFailed() {
		using (Session s = new Session()) {
			// Without products.json on the server, the launch stops in SDInitial with the
			// initial-download alert, whose message ends in 2.
			File.Delete(Path.Combine(s.MediaPath, "v2", "live", "Jalrovex", "1.0", "products.json"));
			s.Do("wait 6");
			Assert.Contains("alert: Download Failed! | Download of an initial file failed. 2 | Ok", Device.Shown);
			Assert.Equal("SDInitial", Application.loadedLevelName);
		}
	}

	[Fact]
	public void AProductThatFailsToDownloadAtLaunchStillLetsTheLaunchFinish() {
		// Downloading every product at launch, with one binary of product 1002 missing, must raise
		// a download alert and still reach the start scene. The 20 s wait covers all the
		// downloads.
		using (Session s = new Session(config: json => json.Replace("\"downloadAllProductsOnLaunch\": false", "\"downloadAllProductsOnLaunch\": true"))) {
			File.Delete(Path.Combine(s.MediaPath, "v2", "products", "1002", "lumo_stand.bin"));
			s.Do("wait 20");
			Assert.Contains(Device.Shown, line => line.StartsWith("alert: Download Failed!"));
			Assert.Equal("SDStartScene", Application.loadedLevelName);
		}
	}

	[Fact]
	public void CacheLoadsAFileBackWholeAndWritesTemporaryFilesInsideTheirFolder() {
		using (Session s = new Session()) {
			s.Do("wait 8");
			// The buffer is 10,000,001 bytes with a 7 in the last byte, so a load that stops at
			// 10,000,000 bytes fails the equality check.
			byte[] data = new byte[10000001];
			data[10000000] = 7;
			CacheController.Instance.SaveBytesToDisk(data, "https://media.example/x/whole.bin");
			CacheController.Instance.LoadBytesFromDisk("https://media.example/x/whole.bin");
			Assert.Equal(data, AssetController.Instance.loadedBytes["https://media.example/x/whole.bin"]);
			// With both flags set, the file is written under temporaryCachePath, named by the
			// URL's file name.
			CacheController.Instance.SaveBytesToDisk(new byte[] { 1 }, "https://media.example/x/clip.mp4", true, true);
			Assert.True(File.Exists(Path.Combine(Application.temporaryCachePath, "clip.mp4")));
		}
	}

	[Fact]
	public void CacheEvictsTheOldestSavesUntilItFitsItsLimit() {
		using (Session s = new Session()) {
			// The launch files plus 100,000,000 + 100,000,001 = 200,000,001 bytes exceed the
			// limit, so big1 and all older entries are evicted. That leaves "big2#" as the list,
			// with files named by the URL's name without its extension.
			s.Do("wait 8"); // the launch saved config, products and layout; the limit is 200,000,000 bytes
			string cache = Path.Combine(s.DataPath, "Cache");
			try {
				CacheController.Instance.SaveBytesToDisk(new byte[100000000], "https://media.example/x/big1.bin");
				CacheController.Instance.SaveBytesToDisk(new byte[100000001], "https://media.example/x/big2.bin");
				Assert.Equal("big2#", File.ReadAllText(Path.Combine(cache, "cacheList")));
				Assert.False(File.Exists(Path.Combine(cache, "big1")));
				Assert.True(File.Exists(Path.Combine(cache, "big2")));
			}
			finally {
				// Session.Dispose only stops the media server, so the 200 MB cache folder is
				// removed here.
				Directory.Delete(cache, true);
			}
		}
	}
}
