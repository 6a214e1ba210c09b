/*
 * Runs OnInvoke on a fixed number of background threads, each parked on its own AutoResetEvent
 * until Invoke sets all of them or a stop is requested. Three manual-reset events carry the shared
 * state: resumeWaitHandle is reset while suspended, requestStopWaitHandle is set by a stop
 * request, and stopWaitHandle is set when a thread leaves its loop. CheckStatus turns these into
 * blocking or a WorkerStopException, which unwinds a thread quietly; other exceptions from
 * OnInvoke are logged and raised through ExceptionOccurred while the thread keeps looping.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ValnoRa.Base.Logging.LoggingServices;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.Workers
{
    public abstract class ThreadWorker : WorkerBase
    {
        private readonly bool autoInvoke;
        private readonly Dictionary<Thread, EventWaitHandle> invokeWaitHandles = new Dictionary<Thread, EventWaitHandle>();
        private readonly int noOfThreads = 1;
        private readonly EventWaitHandle requestStopWaitHandle = new ManualResetEvent(false);
        private readonly EventWaitHandle resumeWaitHandle = new ManualResetEvent(true);
        /// <summary>
        /// Starts set so that a join before any start returns at once.
        /// </summary>
        private readonly EventWaitHandle stopWaitHandle = new ManualResetEvent(true);
        private readonly ICollection<Thread> threads = new List<Thread>();
        private object invokeWaitHandlesSyncObject = new object();
        public event EventHandler<ExceptionEventArgs> ExceptionOccurred;

        public ThreadWorker(int noOfThreads = 1, bool autoInvoke = false)
        {
            this.noOfThreads = noOfThreads;
            this.autoInvoke = autoInvoke;
        }

        protected void CheckStatus()
        {
            // Waking on the stop request as well means a suspended thread still ends when stopped.
            WaitHandle.WaitAny(new[] {resumeWaitHandle, requestStopWaitHandle});
            if (requestStopWaitHandle.WaitOne(0)) throw new WorkerStopException();
        }

        protected void Invoke()
        {
            // Each AutoResetEvent releases one wait and resets, so several Invoke calls before a
            // thread waits again yield a single OnInvoke run.
            foreach (var h in invokeWaitHandles.Values)
                h.Set();
        }

        protected virtual void OnExceptionOccurred(Exception exception)
        {
            this.ExceptionOccurred.RaiseAsync(this, new ExceptionEventArgs(exception));
        }

        protected override void OnJoin()
        {
            // Waits for the first thread to leave its loop, then joins every thread.
            stopWaitHandle.WaitOne();
            foreach (var t in threads)
                t.Join();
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
            requestStopWaitHandle.Reset();
            resumeWaitHandle.Set();
            // Reset before the threads start, so a join after this start waits until a thread has
            // exited.
            stopWaitHandle.Reset();
            StartThread();
        }

        protected override void OnSuspend()
        {
            resumeWaitHandle.Reset();
        }

        protected abstract void OnInvoke();

        protected override void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
        {
            base.RegisterDisposableObjects(disposableObjects);

            foreach (var h in invokeWaitHandles.Values)
                disposableObjects.Add(h);
            disposableObjects.Add(resumeWaitHandle);
            disposableObjects.Add(requestStopWaitHandle);
        }
        
        protected void WaitOneOrCheckStatus(WaitHandle waitHandle)
        {
            WaitHandle.WaitAny(new[] { waitHandle, requestStopWaitHandle });
            CheckStatus();
        }

        private WaitHandle GetCurrentInvokeWaitHandle()
        {
            lock (invokeWaitHandlesSyncObject)
                return invokeWaitHandles[Thread.CurrentThread];
        }

        private void StartThread()
        {
            // A restart replaces the previous threads and their events with new ones.
            threads.Clear();
            invokeWaitHandles.Clear();

            for (var i = 0; i < noOfThreads; i++)
            {
                var t = new Thread(ThreadProc) {IsBackground = true, Name = i.ToString()};
                threads.Add(t);
                invokeWaitHandles.Add(t, new AutoResetEvent(false));
            }

            // Threads start only after every event is in the dictionary, so each thread's lookup
            // in GetCurrentInvokeWaitHandle finds its own entry.
            threads.ForEach(thread => thread.Start());

            // With autoInvoke each thread runs OnInvoke once right after starting, without waiting
            // for an enqueue.
            if (autoInvoke)
                Invoke();
        }

        private void ThreadProc()
        {
            try
            {
                while (true)
                {
                    var invokeWaitHandle = GetCurrentInvokeWaitHandle();
                    WaitHandle.WaitAny(new[] {invokeWaitHandle, requestStopWaitHandle});

                    CheckStatus();

                    try
                    {
                        Logger.Info("Invoke...");
                        OnInvoke();
                    }
                    catch (ThreadAbortException)
                    {
                        // Abort and stop exceptions are rethrown to the outer handlers, which end
                        // the thread instead of looping.
                        throw;
                    }
                    catch (WorkerStopException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Eccezione durante l'invoke", ex);
                        OnExceptionOccurred(ex);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                Logger.Info("Thread abortito");
            }
            catch (WorkerStopException)
            {
            }
            catch (Exception exc)
            {
                Logger.Error("Eccezione durante l'esecuzione del worker", exc);
                OnExceptionOccurred(exc);
            }
            finally
            {
                // Set on every exit path so OnJoin can proceed.
                stopWaitHandle.Set();
            }
        }
    }
}
