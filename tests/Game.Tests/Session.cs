// Test helper: the app started in the Player from a scene, with the media stand-in on a free
// loopback port serving a copy of stubs/media, and a fresh data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each Session owns one media server and two fresh temporary folders. Dispose stops only the
/// server, so the folders stay behind.
/// </summary>
public sealed class Session : IDisposable {
	/// <summary>
	/// Found once by walking up from the test binaries to the folder that holds Game.sln.
	/// </summary>
	public static readonly string Root = FindRoot();
	public readonly string DataPath;
	public readonly string MediaPath;
	public readonly StringWriter Output = new StringWriter();
	public readonly Commands Commands;
	private readonly MediaServer media;

	// config: changes to the sample config's JSON text before it is served (null: as it is).
	public Session(string scene = "SDInitial", Func<string, string> config = null, UnityEngine.Player.Options options = null, string dataPath = null) {
		// Each session gets its own copy of the media folder under a new Guid, so config edits
		// never touch stubs/media.
		MediaPath = Path.Combine(Path.GetTempPath(), "jalrovex-media-" + Guid.NewGuid().ToString("N"));
		CopyFolder(Path.Combine(Root, "stubs", "media"), MediaPath);
		// The config is rewritten before the server starts and the app launches, so the very first
		// request already sees the edit.
		if (config != null) WriteConfig(config(ReadConfig()));
		// A caller may pass an existing data folder; otherwise a new one is created.
		DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "jalrovex-data-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(DataPath);
		media = MediaServer.Start(MediaPath, 0);
		// The app's media host is mapped to this session's loopback server through a process-wide
		// environment variable. This is one reason test parallelization is disabled for the
		// assembly.
		Environment.SetEnvironmentVariable("STANDIN_HOSTS", "https://media.example/=" + media.BaseUrl);
		Commands = new Commands(Output, false);
		Restart(scene, options);
	}

	// Starts the app again on the same data folder and media.
	public void Restart(string scene = "SDInitial", UnityEngine.Player.Options options = null) {
		// The data folder and media are kept, so files cached by the earlier run survive, which
		// the launch tests rely on.
		UnityEngine.Player.Start(scene, Path.Combine(Root, "Assets"), DataPath, options ?? new UnityEngine.Player.Options());
	}

	public string ConfigPath { get { return Path.Combine(MediaPath, "v2", "live", "Jalrovex", "1.0", "config.json.gz"); } }

	public string ReadConfig() {
		// The served config is stored gzip-compressed, so it is decompressed to text here.
		using (GZipStream zip = new GZipStream(File.OpenRead(ConfigPath), CompressionMode.Decompress))
		using (StreamReader reader = new StreamReader(zip)) return reader.ReadToEnd();
	}

	public void WriteConfig(string json) {
		// File.Create truncates the old file before the edited JSON is compressed in as UTF-8.
		using (GZipStream zip = new GZipStream(File.Create(ConfigPath), CompressionLevel.Fastest))
			zip.Write(Encoding.UTF8.GetBytes(json));
	}

	public Session Do(params string[] lines) {
		// Lines run in order, and the session is returned so that calls can be chained.
		foreach (string line in lines) Commands.Run(line);
		return this;
	}

	public string Screen(string path = null) {
		return UnityEngine.Player.Screen(path);
	}

	public GameObject Find(string path) {
		return UnityEngine.Player.FindObject(path);
	}

	public void Dispose() {
		media.Stop();
	}

	static void CopyFolder(string from, string to) {
		Directory.CreateDirectory(to);
		// File.Copy throws if a target exists, which cannot happen under the freshly named folder.
		foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
		foreach (string dir in Directory.GetDirectories(from)) CopyFolder(dir, Path.Combine(to, Path.GetFileName(dir)));
	}

	static string FindRoot() {
		for (DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent) {
			if (File.Exists(Path.Combine(dir.FullName, "Game.sln"))) return dir.FullName;
		}
		// Reached only when no ancestor of the test binaries' folder contains Game.sln.
		throw new InvalidOperationException("Game.sln not found");
	}
}
