// Stand-in for Unity's player on the device: starts the app from its first scene and runs the
// typed commands of standard input (see the README).
using System;
using System.IO;
using UnityEngine;

public static class Program {
	public static int Main(string[] args) {
		UnityEngine.Player.Options options = new UnityEngine.Player.Options();
		string scene = "SDInitial";
		string data = Path.Combine(Path.GetTempPath(), "jalrovex-data");
		string assets = FindAssets();
		for (int i = 0; i < args.Length; i++) {
			switch (args[i]) {
				case "--scene": scene = args[++i]; break;
				case "--data": data = args[++i]; break;
				case "--assets": assets = args[++i]; break;
				case "--screen":
					string[] size = args[++i].Split('x');
					options.width = int.Parse(size[0]);
					options.height = int.Parse(size[1]);
					break;
				case "--dpi": options.dpi = Commands.Number(args[++i]); break;
				case "--offline": options.offline = true; break;
				case "--src": options.srcValue = args[++i]; break;
				case "--pref":
					string[] pref = args[++i].Split(new char[] { '=' }, 2);
					options.prefs[pref[0]] = pref[1];
					break;
				default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
			}
		}
		UnityEngine.Player.Start(scene, assets, data, options);
		Commands commands = new Commands(Console.Out, true);
		string line;
		while (!commands.quit && (line = Console.ReadLine()) != null) {
			commands.Run(line);
		}
		return 0;
	}

	static string FindAssets() {
		for (DirectoryInfo dir = new DirectoryInfo(Directory.GetCurrentDirectory()); dir != null; dir = dir.Parent) {
			if (Directory.Exists(Path.Combine(dir.FullName, "Assets", "Scenes"))) return Path.Combine(dir.FullName, "Assets");
		}
		return "Assets";
	}
}
