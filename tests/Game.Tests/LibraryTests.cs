// Job 14: the library calls: the threading helpers, encryption, analytics.
using System;
using System.Collections;
using System.Threading;
using UnityEngine;
using UnityThreading;
using Xunit;

public class LibraryTests {
	[Fact]
	public void ThreadHelpersRunTheirWorkOnTheirOwnThreads() {
		// Before a Dispatcher exists on the calling thread, constructing an ActionThread throws;
		// creating the Dispatcher lets the later constructions succeed.
		Assert.Throws<InvalidOperationException>(() => new ActionThread(thread => { }));
		Assert.Null(Dispatcher.CurrentNoThrow);
		new Dispatcher();

		ManualResetEvent actionDone = new ManualResetEvent(false);
		ActionThread handedThread = null;
		int callingThread = Environment.CurrentManagedThreadId, actionThread = callingThread;
		// The ActionThread starts on construction, runs the action on another thread and hands the
		// thread object to it.
		ActionThread action = new ActionThread(thread => { handedThread = thread; actionThread = Environment.CurrentManagedThreadId; actionDone.Set(); });
		Assert.True(actionDone.WaitOne(5000));
		Assert.Same(action, handedThread);
		Assert.NotEqual(callingThread, actionThread);

		int steps = 0;
		ManualResetEvent enumeratorDone = new ManualResetEvent(false);
		// The false argument keeps the thread from starting, so no step runs during the 100 ms
		// sleep; Start then runs all three steps.
		EnumeratableActionThread enumerated = new EnumeratableActionThread(thread => Count(() => steps++, 3, enumeratorDone), false);
		Thread.Sleep(100);
		Assert.Equal(0, steps);
		enumerated.Start();
		Assert.True(enumeratorDone.WaitOne(5000));
		Assert.Equal(3, steps);

		int ticks = 0;
		// The action runs every 10 ms, so 300 ms gives well over 2 ticks. The 100 ms after Exit
		// lets any tick in flight finish, and the 200 ms after that must add no tick.
		TickThread tick = new TickThread(() => Interlocked.Increment(ref ticks), 10);
		Thread.Sleep(300);
		tick.Exit();
		Thread.Sleep(100);
		int ticksAtExit = ticks;
		Thread.Sleep(200);
		Assert.True(ticksAtExit > 2);
		Assert.Equal(ticksAtExit, ticks);
	}

	/// <summary>
	/// Yields after each step, so the enumerator takes `times` steps and signals `done` only after
	/// the last one.
	/// </summary>
	static IEnumerator Count(Action step, int times, ManualResetEvent done) {
		for (int i = 0; i < times; i++) {
			step();
			yield return null;
		}
		done.Set();
	}

	[Fact]
	public void EncryptGivesBase64ThatDecryptsBack() {
		string secret = AppController.Encrypt("product 1001;ref=mail");
		Assert.NotEqual("product 1001;ref=mail", secret);
		// FromBase64String throws a FormatException unless Encrypt's output is valid Base64.
		Convert.FromBase64String(secret);
		Assert.Equal("product 1001;ref=mail", AppController.Decrypt(secret));
	}

	[Fact]
	public void TimedAnalyticsEventReportsTheScreenTimeAcrossASceneChange() {
		using (Session s = new Session()) {
			s.Do("wait 6");
			Assert.Contains("flurry: session start JALROVEXFLURRY0001", Device.Shown);
			Assert.Equal("SDStartScene", Application.loadedLevelName);
			// The start screen's expected time is its time so far plus the coming 3 s wait. The
			// reported milliseconds must fall within ±1000 of that: for example, 5.2 s accepts
			// 4200 to 6200.
			float shown = Time.timeSinceLevelLoad + 3f;
			s.Do("wait 3", "tap GoToARScene", "wait 1");
			Assert.Equal("SDARScene", Application.loadedLevelName);
			Assert.Contains("flurry: event Start Screen", Device.Shown);
			string timing = Device.Shown.Find(line => line.StartsWith("analytics: timing Start Screen "));
			Assert.InRange(long.Parse(timing.Substring("analytics: timing Start Screen ".Length)), (long)(shown * 1000f) - 1000, (long)(shown * 1000f) + 1000);
		}
	}
}
