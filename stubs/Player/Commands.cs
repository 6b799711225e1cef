// Stand-in for the device and Unity's player: turns the typed commands of DESIGN.md into the
// device input that the engine and plug-in stand-ins take, and runs the frames.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

public class Commands {
	public const float FrameTime = 1f / 30f;
	public bool realTime;
	public bool quit;
	private readonly TextWriter output;

	public Commands(TextWriter output, bool realTime) {
		this.output = output;
		this.realTime = realTime;
	}

	public static float Number(string text) {
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	// Runs the frames of the given game time; downloads in flight finish before the next frame,
	// as on a device fast enough not to wait for them.
	public void Wait(float seconds) {
		int frames = Math.Max(1, (int)Math.Round(seconds / FrameTime));
		for (int i = 0; i < frames && !quit; i++) {
			Frame();
		}
	}

	void Frame() {
		DateTime started = DateTime.UtcNow;
		UnityEngine.Player.WaitForRequests(10000);
		UnityEngine.Player.Step(FrameTime);
		if (realTime) {
			int rest = (int)(FrameTime * 1000 - (DateTime.UtcNow - started).TotalMilliseconds);
			if (rest > 0) Thread.Sleep(rest);
		}
	}

	public void Run(string line) {
		string[] a = line.Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		if (a.Length == 0 || a[0].StartsWith("#")) return;
		string rest = line.Trim().Substring(a[0].Length).Trim();
		switch (a[0]) {
			case "wait": Wait(Number(a[1])); return;
			case "screen": output.Write(UnityEngine.Player.Screen(a.Length > 1 ? a[1] : null)); return;
			case "tap":
				GameObject target = UnityEngine.Player.FindObject(a[1]);
				if (target == null) { output.WriteLine("no object " + a[1]); return; }
				UICamera.StandInTap(target);
				break;
			case "touch":
				TouchPhase phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), a[1], true);
				if (a.Length > 5) UnityEngine.Player.SetTouches(phase, new Vector2(Number(a[2]), Number(a[3])), new Vector2(Number(a[4]), Number(a[5])));
				else UnityEngine.Player.SetTouches(phase, new Vector2(Number(a[2]), Number(a[3])));
				break;
			case "marker":
				if (a[2] == "found") QCARStandIn.MarkerFound(a[1]); else QCARStandIn.MarkerLost(a[1]);
				break;
			case "cloud": QCARStandIn.CloudResult(a[1], a.Length > 2 ? Number(a[2]) : 1f); break;
			case "quality": QCARStandIn.SetFrameQuality(a[1]); break;
			case "page": UniWebView.StandInPageMessage(rest); break;
			case "js": UniWebView.StandInQueueJson(rest); break;
			case "type": UnityEngine.Player.SetKeyboardText(rest); break;
			case "send":
				GameObject receiver = GameObject.Find(a[1]);
				if (receiver == null) { output.WriteLine("no object " + a[1]); return; }
				if (a.Length > 3) receiver.SendMessage(a[2], string.Join(" ", a, 3, a.Length - 3));
				else receiver.SendMessage(a[2]);
				break;
			case "camera":
				// The device's place, looking at the marker, which stands at the origin.
				Camera.main.transform.position = new Vector3(Number(a[1]), Number(a[2]), Number(a[3]));
				Camera.main.transform.LookAt(Vector3.zero, new Vector3(0, 1, 0));
				break;
			case "online": UnityEngine.Player.SetOnline(a[1] == "on"); break;
			case "orientation": UnityEngine.Player.SetOrientation((DeviceOrientation)Enum.Parse(typeof(DeviceOrientation), a[1], true)); break;
			case "pause": UnityEngine.Player.Pause(); break;
			case "resume": UnityEngine.Player.Resume(); break;
			case "link":
				// The web-link plug-in keeps the opening URI for the app and brings it to the front.
				PlayerPrefs.SetString("url", rest);
				UnityEngine.Player.Pause();
				UnityEngine.Player.Resume();
				break;
			case "quit": UnityEngine.Player.Quit(); quit = true; return;
			default: output.WriteLine("unknown command: " + a[0]); return;
		}
		Frame();
	}
}
