/*
 * Base of the helper threads: a named background thread that runs Do once and then steps through
 * the enumerator that Do returns, until it ends or exitEvent is set. The thread starts at
 * construction when autoStartThread is true, else when Start is called.
 */
namespace UnityThreading
{
	using System.Collections;
	using System.Threading;

	public abstract class ThreadBase
	{
		protected Dispatcher targetDispatcher;
		protected ManualResetEvent exitEvent = new ManualResetEvent(false);
		private Thread thread;
		private string threadName;

		public ThreadBase(string threadName, Dispatcher targetDispatcher, bool autoStartThread)
		{
			this.threadName = threadName;
			this.targetDispatcher = targetDispatcher;
			if (autoStartThread)
			{
				Start();
			}
		}

		public void Start()
		{
			exitEvent.Reset();
			thread = new Thread(DoInternal);
			thread.Name = threadName;
			thread.IsBackground = true;
			thread.Start();
		}

		/// <summary>
		/// Tells the thread to exit: sets exitEvent, which Do and the enumerator loop watch.
		/// </summary>
		public void Exit()
		{
			exitEvent.Set();
		}

		private void DoInternal()
		{
			IEnumerator enumerator = Do();
			if (enumerator == null)
			{
				return;
			}
			while (exitEvent.InterWaitOne(0) == false && enumerator.MoveNext())
			{
			}
		}

		protected abstract IEnumerator Do();
	}
}
