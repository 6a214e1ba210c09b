using System;
using System.Threading;
using System.Windows;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Utils
{
  /// <summary>
  /// Provides methods for working with delegates.
  /// </summary>
  public static class DelegateUtils
  {

    /// <summary>
    /// This function invokes the delegate 'd'.
    /// If 'd' is a delegate bound to a DependencyObject's method,
    /// this function will queue the call on the UI thread.
    /// Otherwise this function blocks and waits for the method to finish.
    /// </summary>
    /// <param name="d">Delegate for a method to invoke</param>
    /// <param name="args">Arguments to pass to the method</param>
    public static void Invoke(Delegate d, params object[] args)
    {
      // Handlers whose target is not a DependencyObject run on the calling thread before this
      // returns.
      InvokeDelegateInternal(d, false, args);
    }

    /// <summary>
    /// This function invokes the delegate 'd'.
    /// If 'd' is a delegate bound to a DependencyObject's method,
    /// this function will work on the UI thread.
    /// This function DOES NOT block.
    /// </summary>
    /// <param name="d">Delegate for a method to invoke</param>
    /// <param name="args">Arguments to pass to the method</param>
    public static void InvokeAsync(Delegate d, params object[] args)
    {
      // Every handler is queued, either on its target's Dispatcher or on the thread pool, so this
      // returns before any of them runs.
      InvokeDelegateInternal(d, true, args);
    }

    /// <summary>
    /// Alternativa più efficiente a EventHandler&lt;TEventArgs&gt;.InvokeAsync
    /// </summary>
    public static void RaiseAsync<TEventArgs>(EventHandler<TEventArgs> del, object sender, TEventArgs e)
      where TEventArgs : EventArgs
    {
      // A null delegate means there are no subscribers, so nothing is raised.
      if (del != null)
      {
        DelegateUtils.InvokeAsync(del, sender, e);
      }
    }

    /// <summary>
    /// Alternativa più efficiente a EventHandler&lt;TEventArgs&gt;.Invoke
    /// </summary>
    public static void RaiseSync<TEventArgs>(EventHandler<TEventArgs> del, object sender, TEventArgs e)
      where TEventArgs : EventArgs
    {
      if (del != null)
      {
        DelegateUtils.Invoke(del, sender, e);
      }
    }

    // callback per la BeginInvoke di un delegato
    private delegate void AsyncInvokeCallback(Delegate d, params object[] args);

    private static void InvokeDelegateCallback(Delegate d, params object[] args)
    {
      d.DynamicInvoke(args);
    }

    /// <summary>
    /// Each handler in the invocation list runs on its own, so one that throws is logged and the
    /// others still run. No exception from the handlers or their arguments ever reaches the caller.
    /// </summary>
    private static void InvokeDelegateInternal(Delegate d, bool async, params object[] args)
    {
      try
      {
        if (d != null)
        {
          Delegate[] callbackChain = d.GetInvocationList();

          foreach (Delegate callback in callbackChain)
          {
            try
            {
              if (callback.Target != null || callback.Method.IsStatic)
              {
                // Handlers bound to a DependencyObject are marshalled to that object's Dispatcher,
                // since its members may only be touched from the thread that owns it.
                DependencyObject dpo = callback.Target as DependencyObject;
                if (dpo != null)
                {
                  if (async)
                  {
                    dpo.Dispatcher.BeginInvoke(delegate() { callback.DynamicInvoke(args); });
                  }
                  else
                  {
                    dpo.Dispatcher.BeginInvoke(delegate() { callback.DynamicInvoke(args); });
                  }
                }
                else
                {
                  if (async)
                  {
                    // Pool work items need their own catch: they run after this method has
                    // returned, so an exception there would escape the surrounding handlers.
                    ThreadPool.QueueUserWorkItem(delegate(object state)
                    {
                      try
                      {
                        callback.DynamicInvoke(args);
                      }
                      catch (Exception ex)
                      {
                        LogManager.GenericLogger.Error("InvokeDelegateInternal su singolo callback", ex);
                      }

                    });
                  }
                  else
                  {
                    // DynamicInvoke wraps a handler's exception in TargetInvocationException. args
                    // must match the handler's parameters in count and type, or it throws.
                    callback.DynamicInvoke(args);
                  }
                }
              }
            }
            catch (Exception ex)
            {
              LogManager.GenericLogger.Error("InvokeDelegateInternal su singolo callback", ex);
            }
          }
        }
      }
      catch (Exception ex)
      {
        LogManager.GenericLogger.Error("InvokeDelegateInternal", ex);
      }
    }
  }
}
