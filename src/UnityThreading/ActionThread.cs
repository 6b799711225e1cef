/*
 * Runs one Action<ActionThread> as a ThreadBase subclass. The constructor stores the delegate and
 * calls Start when asked to. The overridden Do calls the delegate once, passing the thread itself,
 * and returns null rather than an enumerator.
 */
namespace UnityThreading
{
	using System;
	using System.Collections;
	
	/// <summary>
	/// ActionThread.
	/// This class is a special helper class for running a single Action on an own thread.
	/// You can call Action.BackgroundThread or Action.ImmediateBackgroundThread too, in
	/// order to get an ActionThread.
	/// </summary>
	public sealed class ActionThread : ThreadBase
	{
		#region Fields
		
		/// <summary>
		/// The action.
		/// </summary>
		private Action<ActionThread> action;
	
		#endregion
	
		#region Constructor	
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ActionThread"/> class.
		/// The thread will be automatically started.
		/// </summary>
		/// <param name="action">Action.</param>
		public ActionThread(Action<ActionThread> action)
			: this(action, true)
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ActionThread"/> class.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="autoStartThread">
		/// When false you can decide on your own when to start
		/// the thre.
		/// </param>
		public ActionThread(Action<ActionThread> action, bool autoStartThread)
			: base("ActionThread", Dispatcher.Current, false)
		{
			// There is no null check here, so a null action fails only when Do runs, with a
			// NullReferenceException.
			this.action = action;
			
			// When autoStartThread is false, the caller has to call Start itself after
			// construction.
			if (autoStartThread == true)
			{
				this.Start();
			}
		}

		#endregion
		
		#region Protected Methods

		protected override IEnumerator Do()
		{
			// The delegate receives its own ActionThread, so it can reach the thread it runs on.
			this.action(this);
			
			// Null means there is no enumerator; all the work was done in the call above.
			return null;
		}
		
		#endregion
	}
}
