/*
 * Base dispose pattern: Dispose runs the overridable managed and unmanaged hooks at most once,
 * while the finalizer runs only the unmanaged hook when Dispose never ran.
 */
using System;

namespace ValnoRa.Common
{
	public abstract class DisposableObject : IDisposable
	{
		private bool disposed = false;

		#region Finalize
		~DisposableObject()
		{
			if(!disposed)
			{
				DisposeUnmanagedResources();
			}
		}
		#endregion

		#region Dispose
		public void Dispose()
		{
			if(!disposed)
			{
				try
				{
					DisposeManagedResources();
					DisposeUnmanagedResources();
					GC.SuppressFinalize(this);
				}
				finally
				{
					// Set in finally so a throwing hook still marks the object disposed, making
					// later Dispose calls and the finalizer do nothing.
					disposed = true;
				}
			}
		}
		protected virtual void DisposeManagedResources() {}
		protected virtual void DisposeUnmanagedResources() {}
		protected void CheckDisposed()
		{
			if(disposed)
			{
				string typeName = this.GetType().Name;
				throw new ObjectDisposedException(typeName);
			}
		}
		#endregion

		protected bool Disposed
		{
			get{ return disposed; }
		}

	}
}
