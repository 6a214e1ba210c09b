/*
 * Base class for cancellable, suspendable work that reports progress. Execute runs the work on the
 * caller's thread, and ExecuteAsync runs it on a new background thread or the thread pool. Both go
 * through EnterRunning, which rejects a second concurrent run, and then ExecuteInternal, which
 * resets state, calls OnInitialize, GetProgressMaximum, CanExecute, OnBeforeExecute, OnExecute and
 * OnAfterExecute in that order, then builds a JobExecution and raises Executed. Three manual-reset
 * events coordinate a run: one marks a cancel request, one is reset to suspend, and one is set at
 * the end so Join can wait.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.Jobs
{
    /// <summary>
    /// Classe base per jobs
    /// </summary>
    public abstract class Job : DisposableObject, INotifyProgressChanged
    {
        #region variabili interne
        /// <summary>
        /// RequestCancel sets it, and ExecuteInternal resets it at the start of each run.
        /// </summary>
        private readonly EventWaitHandle requestCancelWaitHandle = new ManualResetEvent(false);
        /// <summary>
        /// Starts signalled, meaning the job may proceed. Suspend resets it, so CheckStatus blocks
        /// until Resume or a cancel.
        /// </summary>
        private readonly EventWaitHandle resumeWaitHandle = new ManualResetEvent(true);
        /// <summary>
        /// EnterRunning resets it and ExecuteInternal's finally block sets it, so Join returns once
        /// a run ends, whether it failed, was cancelled or finished normally.
        /// </summary>
        private readonly EventWaitHandle terminateWaitHandle = new ManualResetEvent(false);
        
        /// <summary>
        /// Guards only the check-and-set of isRunning in EnterRunning.
        /// </summary>
        private object isRunningSyncObject = new object();
        
        private bool isRunning;
        private int progressValue;
        /// <summary>
        /// Replaced by GetProgressMaximum at the start of each run.
        /// </summary>
        private int progressMaximum = 100;
        private JobResult result;
        /// <summary>
        /// Assigned only by ExecuteAsync with the NewThread strategy. RequestCancel uses it to
        /// abort the thread when CanAbort allows.
        /// </summary>
        private Thread thread;
        #endregion
        
        #region costruttori

        /// <summary>
        /// Inizializza una nuova istanza della classe <see cref="Job"/>
        /// </summary>
        public Job()
        {
            this.Logger = LogManager.GetLogger(this, LoggerInformation.InformationsAndErrors);
            // ExecuteInternal holds this lock for the whole run. Because the property is settable,
            // jobs given the same object run one at a time.
            this.SyncObject = new object();
        }

        #endregion
          
        #region eventi
        /// <summary>
        /// Evento di esecuzione giunta a termine di job
        /// </summary>
        public event EventHandler<JobExecutedEventArgs> Executed;
        
        /// <summary>
        /// Notifica di cambiamento dello stato di avanzamento
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged;
        #endregion

        #region proprieta'

        /// <summary>
        /// Indicatore di supporto nativo alla cancellazione
        /// </summary>
        public virtual bool CancellationSupported
        {
            get
            {
                return true;
            }
        }

        public Logger Logger
        {
            get;
            set;
        }

        /// <summary>
        /// Indicatore di supporto nativo allo stato di avanzamento
        /// </summary>
        public virtual bool ProgressSupported
        {
            get
            {
                return true;
            }
        }

        public object SyncObject
        {
            get;
            set;
        }

        /// <summary>
        /// Elemento di uscita da consumarsi nel metodo <see cref="CanExecute"/> per agevolare la concatenazione di
        /// job correlati
        /// </summary>
        protected JobResult Result
        {
            get 
            {
                return this.result;
            }

            set
            {
                this.result = value;
            }
        }

        private bool IsCancelled
        {
            get
            {
                // A zero timeout polls the event without blocking.
                return this.requestCancelWaitHandle.WaitOne(0);
            }
        }

        #endregion

        #region metodi pubblici
        
        /// <summary>
        /// Richiede la cancellazione del job ed attesa del termine 
        /// </summary>
        public void Cancel()
        {
            if (!this.CancellationSupported)
            {
                throw new InvalidOperationException();
            }

            this.RequestCancel();
            this.Join();
        }

        public virtual bool CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Inizia l'esecuzione del processo sul thread corrente
        /// </summary>
        /// <exception cref="InvalidOperationException">Un'istanza del processo è già in esecuzione</exception>
        /// <returns>Esito di esecuzione</returns>
        public JobExecution Execute()
        {
            // Throws InvalidOperationException if a run is already in progress.
            this.EnterRunning();

            return this.ExecuteInternal();
        }

        /// <summary>
        /// Inizia l'esecuzione del job in maniera asincrona
        /// </summary>
        /// <param name="strategy">Strategia di esecuzione</param>
        /// <exception cref="InvalidOperationException">Un'istanza del processo è già in esecuzione</exception>
        public void ExecuteAsync(JobAsyncExecutionStrategy strategy = JobAsyncExecutionStrategy.NewThread)
        {
            this.EnterRunning();

            if (strategy == JobAsyncExecutionStrategy.NewThread)
            {
                // The lambda discards the JobExecution, so asynchronous callers receive the
                // outcome through the Executed event.
                this.thread = new Thread(() => this.ExecuteInternal());
                this.thread.IsBackground = true;
                // The apartment state must be set before Start.
                this.thread.SetApartmentState(this.GetThreadApartmentState());
                this.thread.Start();
            }
            else
            {
                // The pool strategy keeps no thread handle, so RequestCancel cannot abort it and
                // stopping depends on CheckStatus alone.
                ThreadPool.QueueUserWorkItem(state => this.ExecuteInternal());
            }
        }
        
        /// <summary>
        /// Attesa del termine del job
        /// </summary>
        /// <returns>Esito di attesa</returns>
        public bool Join()
        {
            // Waits with no timeout. The event is set only when a run finishes, so on a job that
            // has never run this waits until one does.
            return this.terminateWaitHandle.WaitOne();
        }

        /// <summary>
        /// Richiede la cancellazione del job
        /// </summary>
        public void RequestCancel()
        {
            if (!this.CancellationSupported)
            {
                throw new InvalidOperationException();
            }

            // Aborts only when a dedicated thread exists and the subclass opts in through
            // CanAbort. ExecuteInternal catches the resulting ThreadAbortException and logs it.
            if (this.thread != null && this.CanAbort())
            {
                this.thread.Abort();
            }

            // Also releases a CheckStatus that is blocked on a suspend, because it waits on either
            // event.
            this.requestCancelWaitHandle.Set();
        }

        /// <summary>
        /// Riprende l'esecuzione del job sospeso
        /// </summary>
        public void Resume()
        {
            this.resumeWaitHandle.Set();
        }

        /// <summary>
        /// Sospende l'esecuzione del job
        /// </summary>
        public void Suspend()
        {
            this.resumeWaitHandle.Reset();
        }
        #endregion

        #region metodi protetti
        protected virtual bool CanAbort()
        {
            return false;
        }

        /// <summary>
        /// Sets an absolute progress value and reports it against the current maximum.
        /// </summary>
        protected void ChangeProgressValue(int newProgressValue)
        {
            this.progressValue = newProgressValue;
            this.ReportProgress(this.progressValue, this.progressMaximum);
        }

        /// <summary>
        /// Controlla l'eventualità di cancellazione del job e ne solleva eventuale eccezione o flag di esito
        /// <remarks>Da invocare periodicamente all'interno dell'operazione del processo corrente</remarks>
        /// </summary>
        /// <param name="throwException">Richiesta di emissione eccezione di cancellazione</param>
        protected bool CheckStatus(bool throwException = true)
        {
            // Returns at once when resume is signalled, and blocks while the job is suspended. A
            // cancel request releases it even during a suspend.
            WaitHandle.WaitAny(new WaitHandle[]
            {
                this.resumeWaitHandle,
                this.requestCancelWaitHandle
            });

            if (IsCancelled)
            {
                if (throwException)
                {
                    throw new JobCancelledException();
                }

                return true;
            }
            
            return false;
        }

        protected virtual int GetProgressMaximum()
        {
            return 100;
        }

        /// <summary>
        /// Apartment of the thread that ExecuteAsync starts
        /// </summary>
        protected virtual ApartmentState GetThreadApartmentState()
        {
            return ApartmentState.STA;
        }

        /// <summary>
        /// Example: with a maximum of 4, four calls with the default step report 25, 50, 75 and 100
        /// percent.
        /// </summary>
        protected void IncrementProgressValue(int progressIncrement = 1)
        {
            this.progressValue = this.progressValue + progressIncrement;
            this.ReportProgress(this.progressValue, this.progressMaximum);
        }

        protected abstract void OnExecute();

        protected virtual void OnAfterExecute()
        {
        }

        protected virtual void OnBeforeExecute()
        {
        }

        protected virtual void OnExecuted(JobExecutedEventArgs e)
        {
            DelegateUtils.RaiseSync(this.Executed, this, e);
        }

        protected virtual void OnInitialize()
        {
        }

        protected virtual void OnProgressChanged(ProgressChangedEventArgs e)
        {
            DelegateUtils.Invoke(this.ProgressChanged, this, e);
        }
      
        protected override void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
        {
            base.RegisterDisposableObjects(disposableObjects);
            // All three events are disposed with the job, so a run, Join or Cancel after Dispose
            // would touch disposed handles.
            disposableObjects.Add(this.terminateWaitHandle);
            disposableObjects.Add(this.requestCancelWaitHandle);
            disposableObjects.Add(this.resumeWaitHandle);    
        }

        protected void ReportProgress(int progressValue, int progressMaximum)
        {
            // Example: a value of 3 with a maximum of 8 gives 100*3/8 = 37 by integer division. A
            // value at or above the maximum is clamped to 100, and a zero maximum always reports
            // 0.
            int percentage = 0;

            if (progressMaximum != 0)
            {
                if (progressValue >= progressMaximum)
                {
                    percentage = 100;
                }
                else
                {
                    percentage = 100 * progressValue / progressMaximum;
                }
            }

            this.OnProgressChanged(new ProgressChangedEventArgs(percentage, null));
        }
        #endregion

        private void EnterRunning()
        {
            lock (this.isRunningSyncObject)
            {
                if (this.isRunning)
                {
                    throw new InvalidOperationException();
                }

                this.isRunning = true;
                // Reset here, before the work starts, so a Join called straight after ExecuteAsync
                // waits for this run instead of returning on the previous run's signal.
                this.terminateWaitHandle.Reset();
            }
        }

        private JobExecution ExecuteInternal()
        {
            JobExecution jobExecution = null;
            Exception lastException = null;

            try
            {
                lock (this.SyncObject)
                {
                    this.result = null;

                    // Clears any suspend or cancel left over from an earlier run.
                    this.resumeWaitHandle.Set();
                    this.terminateWaitHandle.Reset();
                    this.requestCancelWaitHandle.Reset();

                    OnInitialize();

                    this.progressValue = 0;
                    this.progressMaximum = this.GetProgressMaximum();
                    // Reports 0 percent against 100, which is the same percentage as 0 against the
                    // new maximum.
                    this.ReportProgress(0, 100);

                    // When CanExecute is false, the hooks are skipped and the run ends with no
                    // exception and a null result.
                    if (this.CanExecute())
                    {
                        this.OnBeforeExecute();

                        try
                        {
                            this.OnExecute();
                        }
                        finally
                        {
                            this.OnAfterExecute();
                        }

                        // The final 100 percent is reported only after a normal finish; an
                        // exception skips it.
                        this.ReportProgress(100, 100);
                    }
                    else
                    {
                        this.Logger.Info("CanExecute = false");
                    }
                }
            }
            catch (Exception ex)
            {
                // A cancel makes CheckStatus throw JobCancelledException. Because the cancel event
                // is set, that exception, like any other raised while a cancel is pending, is not
                // kept as the failure.
                if (ex is ThreadAbortException)
                {
                    this.Logger.Info("Thread abortito");
                }
                else if (!IsCancelled)
                {
                    lastException = ex;
                }
            }
            finally
            {
                // Built in finally, so every run yields one JobExecution, whether it succeeded,
                // failed or was cancelled.
                jobExecution = new JobExecution(this.IsCancelled, lastException, this.result);
                jobExecution.DumpToLog(this.Logger);
                
                // Set before Executed is raised, so Join can return before the handlers have run.
                this.terminateWaitHandle.Set();
                this.OnExecuted(new JobExecutedEventArgs(this, jobExecution));

                // Cleared last, after the handlers, so a handler that calls Execute again gets
                // InvalidOperationException.
                this.isRunning = false;
            }
            
            return jobExecution;
        }
    }
}
