/*
 * Works like ActionThread, but the delegate returns an IEnumerator. Do calls the stored Func once
 * with this thread and hands the resulting enumerator back to ThreadBase instead of null.
 * Construction stores the delegate and calls Start only when autoStartThread is true.
 */
namespace UnityThreading
{
	using System;
	using System.Collections;
	
	/// <summary>
	/// EnumeratableActionThread.
	/// This class is a special helper class for running a single enumerateable Action on an own thread.
	/// You can call Action.BackgroundThread or Action.ImmediateBackgroundThread too, in
	/// order to get an ActionThread.
	/// </summary>
	public sealed class EnumeratableActionThread : ThreadBase
	{
		#region Fields
		
		/// <summary>
		/// The action.
		/// </summary>
		private Func<ThreadBase, IEnumerator> enumeratableAction;
		
		#endregion
		
		#region Constructor	

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumeratableActionThread"/> class.
		/// The thread will be automatically started.
		/// </summary>
		/// <param name="enumeratableAction">Action.</param>
		public EnumeratableActionThread(Func<ThreadBase, IEnumerator> enumeratableAction)
			: this(enumeratableAction, true)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="EnumeratableActionThread"/> class.
		/// </summary>
		/// <param name="enumeratableAction">Action.</param>
		/// <param name="autoStartThread">
		/// When false you can decide on your own when to start
		/// the thre.
		/// </param>
		public EnumeratableActionThread(Func<ThreadBase, IEnumerator> enumeratableAction, bool autoStartThread)
			: base("EnumeratableActionThread", Dispatcher.Current, false)
		{
			this.enumeratableAction = enumeratableAction;
			
			// When autoStartThread is false, the caller must start the thread later with Start.
			if (autoStartThread == true)
			{
				this.Start();
			}
		}

		#endregion
		
		#region Protected Methods

		protected override IEnumerator Do()
		{
			// The delegate receives this thread typed as ThreadBase, unlike ActionThread's
			// Action<ActionThread>. If the delegate is an iterator method, this call only creates
			// the enumerator. None of its body runs until something advances it, so a null return
			// or an exception may surface later than expected.
			return this.enumeratableAction(this);
		}
		
		#endregion
	}
}
