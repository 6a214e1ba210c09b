/*
 * Erases a rewritable disc on a worker thread. OnBeforeWork creates the burner and hooks its
 * events. DoWork checks for an erasable disc, starts the erase and blocks on terminatedEvent until
 * the error or completion handler sets it, then ejects the disc. An error description captured by
 * burner_Error is rethrown as a message exception after the eject. OnAfterWork closes the burner.
 */
using System.Threading;
using ValnoRa.Common;
using ValnoRa.Common.Threading;
using ValnoRa.Extensions.StarBurn;

namespace ValnoRa.DiLand
{
	public class EraseDiscWorkerThread : WorkerThread
	{
		private Burner burner = null;
		private ManualResetEvent terminatedEvent = new ManualResetEvent(false);
		private string eraseErrorMessage = null;

		protected override void DoWork()
		{
			string errorMessageKey = null;
			if (burner.NoDisc)
			{
				errorMessageKey = "STR_Op_NoDisc";
			}
			else if (!burner.Erasable)
			{
				errorMessageKey = "STR_Op_NoDiscErasable";
			}
			// Both failure cases eject the disc before reporting the message key.
			if (errorMessageKey != null)
			{
				Disc.Eject();
				throw new WorkerThreadMessageException(errorMessageKey);
			}

			eraseErrorMessage = null;
			burner.Erase();
			terminatedEvent.WaitOne();
			Disc.Eject();
			if (eraseErrorMessage != null)
			{
				throw new WorkerThreadMessageException(eraseErrorMessage);
			}
		}

		private Burner CreateBurner()
		{
			Burner newBurner = BurnerFactory.CreateBurner();
			newBurner.Error += new ErrorEventHandler(burner_Error);
			newBurner.OperationProgress += new OperationProgressEventHandler(burner_OperationProgress);
			return newBurner;
		}

		protected override string GetOperation()
		{
			return "STR_Op_ReadingDisc";
		}

		protected override void OnBeforeWork()
		{
			base.OnBeforeWork();
			burner = CreateBurner();
		}

		protected override void OnAfterWork()
		{
			try
			{
				if (burner != null)
				{
					burner.Close();
					burner = null;
				}
			}
			finally
			{
				base.OnAfterWork();
			}
		}

		private void burner_Error(object sender, ErrorEventArgs e)
		{
			// The message is stored before Set, so DoWork sees it after waking.
			eraseErrorMessage = e.Description;
			terminatedEvent.Set();
		}

		private void burner_OperationProgress(object sender, OperationProgressEventArgs e)
		{
			if (e.Completed)
			{
				terminatedEvent.Set();
				return;
			}

			OnProgressChanged("STR_Op_ErasingDisc", e.Percent, 100);
		}
	}
}
