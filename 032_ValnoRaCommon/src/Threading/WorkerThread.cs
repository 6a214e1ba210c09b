/*
 * Runs a subclass's DoWork on a background thread and reports progress, termination and outcome
 * through events raised asynchronously via DelegateHelper. Start resets the shared manual-reset
 * event and launches ThreadMethod. ThreadMethod calls the initialization, operation and maximum
 * hooks, checks preconditions, then wraps DoWork between OnBeforeWork and OnAfterWork. One event
 * serves as both the stop request and the finished signal: SafeTerminate sets it so work that
 * polls CheckForSafeTerminate throws out, and ThreadMethod sets it on exit. SafeTerminate then
 * waits up to SafeTerminateTimeout, optionally calls ForceSafeTerminateOperations, and aborts the
 * thread if it is still alive.
 */
using System;
using System.Threading;

namespace ValnoRa.Common.Threading
{
	/// <summary>
	/// Summary description for WorkerThread.
	/// </summary>
	public abstract class WorkerThread : DisposableObject
	{
		#region Fields
		private Thread thread = null;
		private ThreadPriority priority = ThreadPriority.Normal;
		private Exception thrownException = null;
		/// <summary>
		/// Set both when termination is requested and when ThreadMethod finishes, so
		/// MarkedForTerminate and WaitHandle read the same signal.
		/// </summary>
		private ManualResetEvent terminatedEvent;
		private WorkerThreadTerminationMethod terminationMethod = WorkerThreadTerminationMethod.None;
		/// <summary>
		/// Milliseconds passed to Thread.Join; the default int.MaxValue makes each Join wait about
		/// 24.8 days.
		/// </summary>
		private int safeTerminateTimeout = int.MaxValue;
		private event TerminatedEventHandler terminated;
		private event ProgressChangedEventHandler progressChanged;
		private string operation = string.Empty;
		private int progressValue = 0;
		private int progressMaximum = 100;
		private bool running = false;
		/// <summary>
		/// Last cumulative value seen by IncDiffProgressValue, used to turn running totals into
		/// increments; it is never reset.
		/// </summary>
		private int lastIncrement = 0;
		#endregion Fields

		#region Constructors
		public WorkerThread()
		{
			this.terminatedEvent = new ManualResetEvent(false);
		}
		#endregion Constructors

		#region Properties
		public Thread Thread
		{
			get { return this.thread; }
		}

		public ThreadPriority Priority
		{
			get { return this.priority; }
			set { this.priority = value; }
		}

		public WaitHandle WaitHandle
		{
			get { return this.terminatedEvent; }
		}

		public int SafeTerminateTimeout
		{
			get { return this.safeTerminateTimeout; }
			set  { this.safeTerminateTimeout = value; }
		}

		public WorkerThreadTerminationMethod TerminationMethod
		{
			get { return this.terminationMethod; }
		}

		public Exception ThrownException
		{
			get { return this.thrownException; }
		}

		public bool Running
		{
			get { return this.running; }
		}

		protected bool MarkedForTerminate
		{
			// Zero-timeout poll: true once the event is set, whether by SafeTerminate or by the
			// thread finishing.
			get { return this.terminatedEvent.WaitOne(0, false); }
		}
		#endregion Properties
		
		#region Events
		public event TerminatedEventHandler Terminated
		{
			add 
			{ 
				lock (this)
				{
					this.terminated += value; 
				}
			}
			remove 
			{ 
				lock (this)
				{
					this.terminated -= value; 
				}
			}
		}

		public event ProgressChangedEventHandler ProgressChanged
		{
			add 
			{ 
				lock (this)
				{
					this.progressChanged += value; 
				}
			}
			remove 
			{ 
				lock (this)
				{
					this.progressChanged -= value; 
				}
			}
		}
		#endregion Events

		#region OnxXXX Methods
		protected virtual void OnTerminated()
		{
			if (this.terminated != null)
			{
				DelegateHelper.AsyncProcessDelegate(this.terminated, new object[] {this, new TerminatedEventArgs(this)});
			}
		}

		protected virtual void OnProgressChanged(string operation, int progressValue, int progressMaximum)
		{
			if (this.progressChanged != null)
			{
				// Clamps only the reported value, e.g. 120 of 100 is sent as 100 while the stored
				// total stays 120.
				if (progressValue > progressMaximum)
				{
					progressValue = progressMaximum;
				}
				DelegateHelper.AsyncProcessDelegate(this.progressChanged, new object[] {this, new ProgressChangedEventArgs(operation, progressValue, progressMaximum)});
			}
		}

		protected void OnProgressChanged(string operation)
		{
			OnProgressChanged(operation, 0, 0);
		}
		#endregion OnxXXX Methods
		
		#region Methods abstract & virtual
		protected abstract void DoWork();

		protected void CheckForSafeTerminate()
		{
			if (this.MarkedForTerminate)
			{
				throw new WorkerThreadTerminateException();
			}
		}

		protected virtual void OnInitializeWork(){}

		protected virtual void OnBeforeWork(){}

		protected virtual void OnAfterWork(){}
		#endregion Methods abstract & virtual

		#region Methods public
		public void Start()
		{
			// Clears an earlier stop or finished signal so a restarted worker is not seen as
			// already marked for terminate.
			this.terminatedEvent.Reset();
			this.thread = new Thread(new ThreadStart(this.ThreadMethod));
			this.thread.IsBackground = true;
			this.thread.Priority = this.priority;
			this.thread.Start();
		}

		public void SafeTerminate()
		{
			if ((this.thread != null) && (this.thread.IsAlive))
			{
				// Enter safe terminate
				// --------------------------
				try
				{
					this.terminatedEvent.Set();
					// Join here runs only when a subclass returns true; with the default false the
					// forced operations are skipped.
					if (this.TryForceSafeTerminateBeforeAbort() && !this.thread.Join(this.safeTerminateTimeout))
					{						
						this.ForceSafeTerminateOperations();
					}
				}
				// --------------------------
				// Exit safe terminate
				finally
				{
					// Runs even if the try throws; a thread still alive after the timeout is
					// aborted.
					if (!this.thread.Join(this.safeTerminateTimeout))
					{
						this.thread.Abort();
					}
				}
			}
		}
		protected override void DisposeManagedResources()
		{
			try
			{
				this.SafeTerminate();
				this.terminatedEvent.Close();
			}
			finally
			{
				base.DisposeManagedResources ();
			}
		}
		#endregion Methods public
		
		#region Methods protected
		protected virtual bool TryForceSafeTerminateBeforeAbort()
		{
			return false;
		}
		
		protected virtual void ForceSafeTerminateOperations(){}

		protected virtual void Rollback(){}

		protected void IncProgressValue(int increment)
		{
			this.progressValue += increment;
			this.OnProgressChanged(this.operation, this.progressValue, this.progressMaximum);
		}

		protected void IncDiffProgressValue(int increment)
		{
			// With calls of 30, 50 then 40, progress grows by 30, then 20, then nothing.
			if (increment > this.lastIncrement)
			{
				int diff = increment - this.lastIncrement;
				this.lastIncrement = increment;
				IncProgressValue(diff);
			}
		}
		#endregion Methods protected
		
		#region Methods virtual in base default
		public virtual bool CanCancel()
		{
			return true;
		}

		protected virtual string GetOperation() 
		{
			return string.Empty;
		}

		protected virtual int GetProgressMaximum()
		{
			return 100;
		}

		protected virtual bool CheckPreconditions()
		{
			return true;
		}
		#endregion Methods virtual in base default
		
		#region Private base methods
		private void ThreadMethod()
		{
			this.running = true;
			try
			{
				try
				{
					this.OnInitializeWork();
					// Set before any work runs, so an abort or cooperative terminate leaves
					// Terminated; only normal completion reaches Completed.
					this.terminationMethod = WorkerThreadTerminationMethod.Terminated;
					this.operation = this.GetOperation();
					this.progressMaximum = this.GetProgressMaximum();
					this.OnProgressChanged(this.operation, this.progressValue, this.progressMaximum);
					if (this.CheckPreconditions())
					{
						this.OnBeforeWork();
						try
						{
							this.DoWork();
						}
						finally
						{
							this.OnAfterWork();
						}
					}
					this.terminationMethod = WorkerThreadTerminationMethod.Completed;
				}
				catch (Exception e)
				{
					// Abort and cooperative terminate keep the earlier state; any other exception
					// becomes Failed. The runtime rethrows a ThreadAbortException after this
					// block, but the outer finally still runs.
					if (!(e is ThreadAbortException) && !(e is WorkerThreadTerminateException))
					{
						this.terminationMethod = WorkerThreadTerminationMethod.Failed;
					}
					this.thrownException = e;
					this.Rollback();
				}
			}
			finally
			{
				// The event is set before Terminated is raised, and running is cleared last.
				this.terminatedEvent.Set();
				this.OnTerminated();
				this.running = false;
			}
		}
		#endregion Private base methods
	}
}
