/*
 * Wraps ManualResetEvent.WaitOne with exitContext set to false, for an integer millisecond timeout
 * or a TimeSpan. Each returns true if the event was signalled within the timeout and false
 * otherwise.
 */
namespace UnityThreading
{
	using System;
	using System.Threading;

	/// <summary>
	/// Wait one extension.
	/// Used for uninterruptable waits.
	/// </summary>
	public static class WaitOneExtension
	{
		#region Methods

		/// <summary>
		/// Wait for manual event reset. uninterruptible
		/// </summary>
		/// <param name="ms">Timeout in milliseconds</param>
		public static bool InterWaitOne(this ManualResetEvent that, int ms)
		{
			// A timeout of 0 just reports the event's current state, as TickThread's loop uses it.
			return that.WaitOne(ms, false);
		}

		/// <summary>
		/// Wait for manual event reset. uninterruptible
		/// </summary>
		/// <param name="duration">Timeout</param>
		public static bool InterWaitOne(this ManualResetEvent that, TimeSpan duration)
		{
			return that.WaitOne(duration, false);
		}
		
		#endregion
	}
}
