/*
 * Runs OnInvoke on a fixed set of background threads, one pass per signal. Each thread owns an
 * auto-reset handle; Invoke sets all of them. A thread then checks the shared resume and
 * stop-request handles before calling OnInvoke. Suspending makes threads block at that check, and
 * a stop request makes it throw WorkerStopException, which ends the loop. WorkerBase calls the On*
 * overrides.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.Workers
{
    public abstract class ThreadWorker : WorkerBase
    {
        #region Campi privati
        private readonly bool autoInvoke;
        private readonly Dictionary<Thread, EventWaitHandle> invokeWaitHandles = new Dictionary<Thread, EventWaitHandle>();
        private readonly int noOfThreads = 1;
        /// <summary>
        /// requestStop set means stop, resume reset means suspended. stopWaitHandle is reset on
        /// start and set when a thread leaves its loop.
        /// </summary>
        private readonly EventWaitHandle requestStopWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        private readonly EventWaitHandle resumeWaitHandle = new EventWaitHandle(true, EventResetMode.ManualReset);
        private readonly EventWaitHandle stopWaitHandle = new EventWaitHandle(true, EventResetMode.ManualReset);
        private readonly ICollection<Thread> threads = new List<Thread>();
        private object invokeWaitHandlesSyncObject = new object();
        #endregion

        #region Costruttore
        /// <summary>
        /// These defaults are read in StartThread, so later changes apply from the next start.
        /// </summary>
        public ThreadWorker(int noOfThreads = 1, bool autoInvoke = false)
        {
            this.noOfThreads = noOfThreads;
            this.autoInvoke = autoInvoke;
            ApartmentState = ApartmentState.STA;
            ThreadPriority = ThreadPriority.BelowNormal;
        }
        #endregion

        #region Eventi
        public event EventHandler<ExceptionEventArgs> ExceptionOccurred;
        #endregion

        #region Proprietà
        public ApartmentState ApartmentState { get; set; }
        public ThreadPriority ThreadPriority { get; set; }
        #endregion

        #region Metodi protetti
        /// <summary>
        /// Blocks while the worker is suspended and returns once it is resumed or a stop is
        /// requested. On a stop it throws WorkerStopException, so a suspended worker can still be
        /// stopped.
        /// </summary>
        protected void CheckStatus()
        {
            WaitHandle[] handles = {resumeWaitHandle, requestStopWaitHandle};
            WaitHandle.WaitAny(handles);
            if (requestStopWaitHandle.WaitOne(0, false)) throw new WorkerStopException();
        }

        /// <summary>
        /// The handles are auto-reset, so several Invoke calls made before a thread waits again
        /// collapse into one pass for that thread.
        /// </summary>
        protected void Invoke()
        {
            foreach (var eventWaitHandle in invokeWaitHandles.Values) eventWaitHandle.Set();
        }

        protected virtual void OnExceptionOccurred(Exception exception)
        {
            DelegateUtils.RaiseAsync(ExceptionOccurred, this, new ExceptionEventArgs(exception));
        }

        protected override void OnJoin()
        {
            // Waits until a thread has ended its loop, then joins every thread so that none is
            // still running afterwards.
            stopWaitHandle.WaitOne();
            foreach (var thread in threads) thread.Join();
        }

        protected override void OnRequestStop()
        {
            requestStopWaitHandle.Set();
        }

        protected override void OnResume()
        {
            resumeWaitHandle.Set();
        }

        protected override void OnStart()
        {
            // The handles go back to their running state before the threads exist, so a stop or
            // suspend left from a previous run does not reach the new threads.
            requestStopWaitHandle.Reset();
            resumeWaitHandle.Set();
            stopWaitHandle.Reset();
            StartThread();
        }

        protected override void OnSuspend()
        {
            resumeWaitHandle.Reset();
        }

        protected override void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
        {
            base.RegisterDisposableObjects(disposableObjects);
            foreach (var invokeWaitHandle in invokeWaitHandles.Values) disposableObjects.Add(invokeWaitHandle);
            disposableObjects.Add(resumeWaitHandle);
            disposableObjects.Add(requestStopWaitHandle);
        }

        /// <summary>
        /// Lets OnInvoke code wait on its own handle without missing a stop. CheckStatus then
        /// throws if a stop is set, or blocks while the worker is suspended.
        /// </summary>
        protected void WaitOneOrCheckStatus(WaitHandle waitHandle)
        {
            WaitHandle[] handles = {waitHandle, requestStopWaitHandle};
            WaitHandle.WaitAny(handles);
            // Se abbiamo il segnale di stop eccezione.
            CheckStatus();
        }

        protected abstract void OnInvoke();
        #endregion

        #region Metodi privati
        private WaitHandle GetCurrentInvokeWaitHandle()
        {
            lock (invokeWaitHandlesSyncObject) return invokeWaitHandles[Thread.CurrentThread];
        }

        private void StartThread()
        {
            threads.Clear();
            invokeWaitHandles.Clear();
            // Background threads do not keep the process alive. Each is named by its index and
            // gets its own invoke handle, keyed by its Thread object.
            for (int i = 0; i < noOfThreads; i++)
            {
                var thread = new Thread(ThreadProc) {IsBackground = true, Priority = ThreadPriority, Name = i.ToString()};
                threads.Add(thread);
                invokeWaitHandles.Add(thread, new EventWaitHandle(false, EventResetMode.AutoReset));
                thread.SetApartmentState(ApartmentState);
            }
            // Threads start only after every handle is registered, so GetCurrentInvokeWaitHandle
            // finds its entry. With autoInvoke set, each thread runs one pass at once.
            CollectionUtils.ForEach(threads, (Thread thread) => thread.Start());
            if (autoInvoke) Invoke();
        }

        private void ThreadProc()
        {
            try
            {
                try
                {
                    while (true)
                    {
                        var waitHandle = GetCurrentInvokeWaitHandle();
                        WaitHandle[] handles = {waitHandle, requestStopWaitHandle};
                        WaitHandle.WaitAny(handles);
                        // Se abbiamo il segnale di stop eccezione.
                        CheckStatus();
                        try
                        {
                            OnInvoke();
                        }
                        catch (ThreadAbortException)
                        {
                            throw;
                        }
                        catch (WorkerStopException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // The failure is logged and passed to ExceptionOccurred, and the loop
                            // goes back to waiting, so one failed pass does not end the thread.
                            Logger.Error("Eccezione durante l'invoke", ex);
                            OnExceptionOccurred(ex);
                        }
                    }
                }
                catch (ThreadAbortException)
                {
                    // Cancels the abort so the thread exits through the finally block.
                    Thread.ResetAbort();
                    Logger.Info("Thread abortito");
                }
                catch (WorkerStopException)
                {
                }
                catch (Exception ex)
                {
                    Logger.Error("Eccezione durante l'esecuzione del worker", ex);
                    OnExceptionOccurred(ex);
                }
            }
            finally
            {
                // Set on every way out of the loop, so OnJoin is not left waiting.
                stopWaitHandle.Set();
            }
        }
        #endregion
    }
}
