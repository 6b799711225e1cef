/*
 * Calls an Action over and over on a background thread, pausing a fixed number of milliseconds
 * after each call, until the inherited exitEvent is set. Do runs the action and then waits on
 * exitEvent and tickEvent together. A timeout or tickEvent starts the next round, and exitEvent
 * ends the loop. Nothing sets tickEvent, so each pause lasts the full tick unless exit is
 * signalled.
 */
namespace UnityThreading
{
	using System;
	using System.Collections;
	using System.Threading;

	/// <summary>
	/// TickThread.
	/// This is a thread class that will fire an action in a dedicated tick loop.
	/// </summary>
	public sealed class TickThread : ThreadBase
	{
		#region Fields
	
		/// <summary>
		/// The tick event.
		/// </summary>
		private ManualResetEvent tickEvent = new ManualResetEvent(false);
		
		/// <summary>
		/// The action.
		/// </summary>
		private Action action;
		
		/// <summary>
		/// The length of a tick in milliseconds.
		/// </summary>
		private int tickLengthInMilliseconds;
	
		#endregion
	
		#region Constructor	
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TickThread"/> class.
		/// The thread will be automatically started.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="tickLengthInMilliseconds">
		/// The length of a tick in milliseconds.
		/// E.g. 100 ms means the action will be called 10 times a second.
		/// </param>
		public TickThread(Action action, int tickLengthInMilliseconds)
			: this(action, tickLengthInMilliseconds, true)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="TickThread"/> class.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="tickLengthInMilliseconds">
		/// The length of a tick in milliseconds.
		/// </param>
		/// <param name="autoStartThread">
		/// When false you can decide on your own when to start
		/// the thre.
		/// </param>
		public TickThread(Action action, int tickLengthInMilliseconds, bool autoStartThread)
			: base("TickThread", Dispatcher.CurrentNoThrow, false)
		{
			// This value is the WaitAny timeout. Zero runs the action back to back, -1 waits
			// indefinitely, and any other negative value makes WaitAny throw.
			this.tickLengthInMilliseconds = tickLengthInMilliseconds;
			this.action = action;
			
			if (autoStartThread == true)
			{
				this.Start();
			}
		}

		#endregion
		
		#region Protected Methods

		protected override IEnumerator Do()
		{
			// The zero timeout polls without blocking. If exit is already set before the first
			// round, the action never runs.
			while (this.exitEvent.InterWaitOne(0) == false)
			{
				this.action();
				
				// WaitAny returns 0 for exitEvent, 1 for tickEvent, or WaitHandle.WaitTimeout. The
				// wait begins only after the action returns, so with 100 ms and a 30 ms action,
				// each round starts about 130 ms after the previous one.
				int result = WaitHandle.WaitAny(new WaitHandle[] { this.exitEvent, this.tickEvent }, this.tickLengthInMilliseconds);
				// An exit signal wakes the wait at once and stops the loop without finishing the
				// remaining tick.
				if (result == 0)
				{
					// exitEvent
					break;
				}
			}
			
			return null;
		}
		
		#endregion
	}
}
