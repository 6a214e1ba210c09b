/*
 * Raises events and invokes delegates one handler at a time, sending each handler to the thread
 * its target belongs to. A target that implements ISynchronizeInvoke goes through its Invoke or
 * BeginInvoke, and a WPF DispatcherObject goes through its Dispatcher. Any other target, or a
 * static handler, runs directly, or on a thread-pool thread through a delegate BeginInvoke that
 * AsyncInvokeCompleted ends. Exceptions thrown during a synchronous call, or while an asynchronous
 * one is queued, are logged per handler and don't stop the remaining handlers.
 */
using System;
using System.ComponentModel;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using System.Windows.Threading;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Utils
{
    public static class DelegateUtils
    {

        /// <summary>
        /// Raises the event asynchronously.
        /// </summary>
        /// <param name="del">The del.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public static void RaiseAsync<TEventArgs>(EventHandler<TEventArgs> del, Object sender, TEventArgs e)
            where TEventArgs : System.EventArgs
        {
            // A null delegate means there are no subscribers, so nothing is queued.
            if (del != null)
            {
                InvokeAsync(del, sender, e);
            }
        }

        /// <summary>
        /// Raises the event synchronously.
        /// </summary>
        /// <param name="del">The del.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        public static void RaiseSync<TEventArgs>(this EventHandler<TEventArgs> del, Object sender, TEventArgs e)
            where TEventArgs : System.EventArgs
        {
            if (del != null)
            {
                Invoke(del, sender, e);
            }
        }

        /// <summary>
        /// GetInvocationList splits a multicast delegate so that each subscriber is routed and
        /// guarded on its own. When async is true, each call is queued and returns without waiting
        /// for the handler.
        /// </summary>
        private static void InvokeDelegateInternal(Delegate d, bool @async, params object[] args)
        {
            //parameters check
            try
            {
                if (d == null) return;

                foreach (Delegate handler in d.GetInvocationList())
                {
                    //excecute handler
                    try
                    {
                        // Static handlers, whose Target is null, run as handlers with no thread affinity.
                        if (handler != null)
                        {
                            // ISynchronizeInvoke is tested before DispatcherObject, so a target
                            // that is both is marshalled through ISynchronizeInvoke.
                            var synch = handler.Target as ISynchronizeInvoke;

                            if (synch != null)
                            {
                                if (async)
                                {
                                    synch.BeginInvoke(handler, args);
                                    continue;
                                }
                                else
                                {
                                    synch.Invoke(handler, args);
                                    continue;
                                }
                            }

                            var dispObj = handler.Target as DispatcherObject;
                            if (dispObj != null)
                            {
                                if (async)
                                {
                                    // Queued at Render priority; this returns at once and the
                                    // handler runs later on the dispatcher's thread.
                                    dispObj.Dispatcher.BeginInvoke(handler, DispatcherPriority.Render, args);
                                    continue;
                                }
                                else
                                {
                                    // Blocks until the handler has run on the dispatcher's thread;
                                    // an exception thrown there comes back here and is logged by
                                    // the per-handler catch.
                                    dispObj.Dispatcher.Invoke(handler, args);
                                    continue;
                                }
                            }

                            if (async)
                            {
                                // The handler is wrapped in AsyncInvokeCallback because the
                                // Delegate base type has no BeginInvoke of its own. The wrapper
                                // calls DynamicInvoke on a thread-pool thread, and
                                // AsyncInvokeCompleted finishes the call.
                                var h = new AsyncInvokeCallback(InvokeDelegateCallback);
                                h.BeginInvoke(handler, args, AsyncInvokeCompleted, null);
                                continue;
                            }
                            else
                            {
                                // DynamicInvoke matches args to the handler's parameters at run
                                // time; an exception from the handler arrives wrapped in
                                // TargetInvocationException.
                                handler.DynamicInvoke(args);
                                continue;
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        LogManager.GenericLogger.Error("InvokeDelegateInternal su singolo callback", ex);
                    }


                }

            }
            catch (Exception ex)
            {
                LogManager.GenericLogger.Error("InvokeDelegateInternal", ex);
            }

        }

        private static void InvokeDelegateCallback(Delegate d, params object[] args)
        {
            d.DynamicInvoke(args);
        }

        /// <summary>
        /// Runs when a thread-pool call ends. EndInvoke rethrows any exception the handler threw,
        /// and it is logged here instead of being lost.
        /// </summary>
        private static void AsyncInvokeCompleted(IAsyncResult ar)
        {
            try
            {
                //Obtain the Async Object    
                AsyncResult result = (AsyncResult)ar;

                //Invoke the Async Object 
                var callback = (AsyncInvokeCallback)result.AsyncDelegate;
                callback.EndInvoke(ar);
            }
            catch (Exception ex)
            {
                LogManager.GenericLogger.Error("AsyncInvokeCompleted", ex);
            }
        }

        public static void InvokeAsync(Delegate d, params object[] args)
        {
            InvokeDelegateInternal(d, true, args);
        }

        public static void Invoke(Delegate d, params object[] args)
        {
            InvokeDelegateInternal(d, false, args);
        }

        private delegate void AsyncInvokeCallback(Delegate d, params object[] args);
    }
}
