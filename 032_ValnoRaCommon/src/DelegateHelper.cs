using System;
using System.ComponentModel;
using System.Threading;

namespace ValnoRa.Common
{
	public sealed class DelegateHelper
	{
		private DelegateHelper()
		{
		}

		/// <summary>
		/// Raises every handler and waits for it: a handler whose target is a control is run on the
		/// control's thread, any other on the calling thread.
		/// </summary>
		public static void ProcessDelegate(Delegate del, params object[] args)
		{
			foreach (Delegate handler in del.GetInvocationList())
			{
				ISynchronizeInvoke synch = handler.Target as ISynchronizeInvoke;
				if (synch != null && synch.InvokeRequired)
				{
					synch.Invoke(handler, args);
				}
				else
				{
					handler.DynamicInvoke(args);
				}
			}
		}

		/// <summary>
		/// Raises every handler without waiting for it: a handler whose target is a control is
		/// posted to the control's thread, any other runs on a pool thread. A handler's exception
		/// is swallowed so it cannot end the process.
		/// </summary>
		public static void AsyncProcessDelegate(Delegate del, object[] args)
		{
			foreach (Delegate handler in del.GetInvocationList())
			{
				ISynchronizeInvoke synch = handler.Target as ISynchronizeInvoke;
				if (synch != null)
				{
					synch.BeginInvoke(handler, args);
				}
				else
				{
					ThreadPool.QueueUserWorkItem(delegate(object state)
					{
						try
						{
							handler.DynamicInvoke(args);
						}
						catch
						{
						}
					});
				}
			}
		}
	}
}
