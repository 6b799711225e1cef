/*
 * The dispatcher of a thread: a thread gets one by creating it, and the helper threads take the
 * calling thread's dispatcher as their target. Current throws where the calling thread has none;
 * CurrentNoThrow gives null there.
 */
namespace UnityThreading
{
	using System;

	public class Dispatcher
	{
		[ThreadStatic]
		private static Dispatcher currentDispatcher;

		public Dispatcher()
		{
			currentDispatcher = this;
		}

		public static Dispatcher Current
		{
			get
			{
				if (currentDispatcher == null)
				{
					throw new InvalidOperationException("No Dispatcher found for the current thread, please create a new Dispatcher instance before calling this property.");
				}
				return currentDispatcher;
			}
		}

		public static Dispatcher CurrentNoThrow
		{
			get
			{
				return currentDispatcher;
			}
		}
	}
}
