/*
 * Base classes for background jobs that process a batch of order folders read from a source path.
 * OrdersWorkerThread loads the orders at initialization. Before the work it decrypts each order's
 * images and sets its transfer mode, and after the work it re-encrypts images in the order folders
 * and under the history folder. IterateOrdersWorkerThread handles orders one at a time, with a
 * cancel check between them. BurnOrdersWorkerThread adds them all to a disc burner and blocks
 * until a burner event signals the end. Log appends timestamped lines to a text file and never
 * lets a failure escape.
 */
#region Using

using System;
using System.IO;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using ValnoRa.Common;
using ValnoRa.Common.Threading;
using ValnoRa.Extensions.StarBurn;
using ErrorEventArgs = ValnoRa.Extensions.StarBurn.ErrorEventArgs;
using ErrorEventHandler = ValnoRa.Extensions.StarBurn.ErrorEventHandler;

#endregion

namespace ValnoRa.DiLand
{
	public abstract class OrdersWorkerThread : WorkerThread
	{

		private string srcPath = string.Empty;		
		private bool onlyCompressed = false;
		private int delay = 0;
		private string historyPath = null;
		private ArrayList orders = null;
		private string logFilePath = null;

		/// <summary>
		/// Chains to the three-argument constructor with onlyCompressed false and delay 0, then
		/// sets the log path to Data\RemoteOrders.log under the application startup folder.
		/// </summary>
		public OrdersWorkerThread(string srcPath) : this(srcPath, false, 0)
		{
			this.logFilePath = CommonHelper.CombinePaths(Application.StartupPath, "Data", "RemoteOrders.log");
		}

		public OrdersWorkerThread(string srcPath, bool onlyCompressed, int delay)
		{
			this.srcPath = srcPath;			
			this.onlyCompressed = onlyCompressed;
			this.delay = delay;
		}

		public string HistoryPath
		{
			get { return this.historyPath; }
			set { this.historyPath = value; }
		}
		
		public ArrayList Orders
		{
			get { return this.orders; }
		}

		/// <summary>
		/// Reads orders, so it depends on OnInitializeWork having filled the list first; an empty
		/// batch means there is no work.
		/// </summary>
		protected override bool CheckPreconditions()
		{
			return (this.orders.Count > 0);
		}

		protected virtual bool IsZipRequiredForTransfer()
		{
			return false;
		}

		protected override void OnInitializeWork()
		{
			this.orders = LabHelper.GetOrders(this.srcPath, this.onlyCompressed, this.delay);
		}

		protected override void OnBeforeWork()
		{
			base.OnBeforeWork();
			foreach (OrderInfo oi in this.Orders)
			{
				// An order is zipped only when it needs zipping and the subclass says the transfer
				// takes zips; any leftover zip is deleted so a fresh one is built later.
				oi.ZipOrder = (oi.ZipRequired && IsZipRequiredForTransfer());
				oi.DeleteZipFile();
				CommonHelper.DecryptImagesDirectory(oi.OrderPath);
				// A failure to set the mode is logged, and the loop goes on with the next order.
				try
				{
					LabHelper.SetTransferredMode(oi.OrderPath, GetTransferredMode());
				}
				catch (Exception ex)
				{
					this.Log("Errore in LabHelper.SetTransferredMode: " + ex.Message);
				}
			}
		}

		protected override void OnAfterWork()
		{
			try
			{
				//Codifico le immagini delle directory degli ordini degli ordini
				foreach (OrderInfo oi in this.Orders)
				{
					// Orders moved into history during the work no longer exist at their old path,
					// so they are skipped here and re-encrypted by the history pass below.
					if (Directory.Exists(oi.OrderPath))
						CommonHelper.EncryptImagesDirectory(oi.OrderPath);
				}
				
				//Codifico le immagini nella cartella degli ordini storicizzati
				if (Directory.Exists(this.HistoryPath))
				{
					string[] orderPaths = Directory.GetDirectories(this.HistoryPath);
					foreach (string orderPath in orderPaths)				
						CommonHelper.EncryptImagesDirectory(orderPath);
				}
			
			}
			finally
			{
				// Runs in finally so the base cleanup happens even if encryption throws.
				base.OnAfterWork();
			}
		}

		protected void CheckForCancel()
		{
			if (this.MarkedForTerminate)
			{
				this.Log("Operazione annullata dall'utente");
				// The resource key travels as a message exception, which unwinds the work from the
				// point of the check.
				throw new WorkerThreadMessageException("STR_Op_OperationCanceled");
			}			
		}

		protected void Log(string log, params object[] args)
		{
			try
			{
				string msg = string.Format(log, args);
				// The file is opened, appended and closed on every call; any error in formatting
				// or writing is swallowed, so logging never stops the work.
				using (TextWriter tw = File.AppendText(this.logFilePath))
				{
					tw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH.mm.ss.fff ", new DateTimeFormatInfo()) + msg);
				}
			}
			catch {}
		}

		protected virtual int GetTransferredMode()
		{
			return 0;
		}

	}		
		
	public abstract class IterateOrdersWorkerThread : OrdersWorkerThread
	{

		public IterateOrdersWorkerThread(string srcPath) : base(srcPath)
		{
		}

		public IterateOrdersWorkerThread(string srcPath, bool onlyCompressed, int delay) : base(srcPath, onlyCompressed, delay)
		{
		}

		/// <summary>
		/// Adds, for each order, the zip size when the order is zipped and the zip exists, and
		/// otherwise the size of its folder; a 3000 zip plus a 5000 folder gives a maximum of 8000.
		/// </summary>
		protected override int GetProgressMaximum()
		{
			int max = 0;
			foreach (OrderInfo oi in this.Orders)
			{
				string orderZipPath = oi.ZipPath;
				if (oi.ZipOrder && File.Exists(orderZipPath))
					max += CommonHelper.GetFileSize(orderZipPath);
				else
					max += CommonHelper.GetDirectorySize(oi.OrderPath);
			}
			return max;
		}

		protected override void DoWork()
		{
			foreach (OrderInfo oi in this.Orders)
			{
				// Cancellation is honoured only between orders, never inside ExecuteOrder.
				this.CheckForCancel();
				this.ExecuteOrder(oi);
			}
		}

		protected abstract void ExecuteOrder(OrderInfo orderInfo);


	}

	public class BurnOrdersWorkerThread : OrdersWorkerThread
	{
		
		private Burner burner = null;
		private ManualResetEvent terminatedEvent = new ManualResetEvent(false);
		private bool importTrackWhenBurnOrders = true;
		private string burnErrorMessage = null;
			
		public BurnOrdersWorkerThread(string srcPath, bool importTrackWhenBurnOrders) : base(srcPath)
		{
			this.importTrackWhenBurnOrders = importTrackWhenBurnOrders;
		}

		public override bool CanCancel()
		{
			return false;
		}

		protected override void DoWork()
		{
			string error = null;
			// The checks run in order: no disc, then a disc that cannot be written, then space;
			// the first failure sets the error key.
			if (this.burner.NoDisc)
				error = "STR_Op_NoDisc";
			else if (!this.burner.Writeable)
				error = "STR_Op_NoDiscWriteable";
			else
			{
				this.burner.VolumeLabel = "Orders_" + DateTime.Now.ToString("ddMMyyyy");
				// Free space is read once; after each path is added, the burner's running estimate
				// is compared with it, and the loop stops at the first order that does not fit.
				int totalSpace = this.burner.FreeSpace;
				foreach (OrderInfo oi in this.Orders)
				{
					if (oi.ZipOrder)
					{
						oi.CreateZipFileIfNeed();
						this.burner.AddPath(oi.ZipPath);
					}
					else
						this.burner.AddPath(oi.OrderPath);
					int estimatedSpace = this.burner.EstimatedSpace;
					if (estimatedSpace > totalSpace)
					{
						error = "STR_Op_NoSpace";
						break;
					}
				}
			}
			if (error != null)
			{
				// Any failed pre-check ejects the disc before throwing.
				Disc.Eject();
				this.Log("Errore in masterizzazione: {0}", error);
				throw new WorkerThreadMessageException(error);
			}

			// Cleared before writing; after StartWrite the thread blocks on terminatedEvent until
			// burner_Error or a completed progress event sets it.
			this.burnErrorMessage = null;
			this.burner.StartWrite();
			this.terminatedEvent.WaitOne();
			Disc.Eject();
			if (this.burnErrorMessage != null)
			{
				this.Log("Errore durante la masterizzazione: {0}", this.burnErrorMessage);
				throw new WorkerThreadMessageException(this.burnErrorMessage);
			}

			if (CommonHelper.IsValidString(this.HistoryPath))
			{
				foreach (OrderInfo oi in this.Orders)
				{
					oi.DeleteZipFile();
					string newOrderPath = Path.Combine(this.HistoryPath, (new DirectoryInfo(oi.OrderPath)).Name);
					// An existing history folder with the same name is deleted first so the move
					// can take place.
					CommonHelper.ForceDeleteDirectory(newOrderPath);
					CommonHelper.MoveDirectory(oi.OrderPath, newOrderPath);						
				}
			}
		}

		private Burner CreateBurner()
		{
			Burner b = BurnerFactory.CreateBurner();
			b.ImportTrack = this.importTrackWhenBurnOrders;
			b.Error += new ErrorEventHandler(burner_Error);
			b.OperationProgress +=new OperationProgressEventHandler(burner_OperationProgress);
			return b;
		}

		protected override string GetOperation()
		{
			return "STR_Op_ReadingDisc";
		}

		protected override void OnBeforeWork()
		{
			base.OnBeforeWork();
			// Created after the base step, so the orders are already decrypted and their ZipOrder
			// is set when DoWork adds them.
			this.burner = CreateBurner();
		}

		protected override void OnAfterWork()
		{
			try
			{
				if (this.burner != null)
				{
					// Closed and cleared before the base step, which re-encrypts the images.
					this.burner.Close();
					this.burner = null;
				}
			}
			finally
			{
				base.OnAfterWork();
			}
		}

		//EVENTI
		private void burner_Error(object sender, ErrorEventArgs e)
		{
			// Stores the description and then releases the wait in DoWork, which throws it after
			// ejecting the disc.
			this.burnErrorMessage = e.Description;
			this.terminatedEvent.Set();
		}
		
		private void burner_OperationProgress(object sender, OperationProgressEventArgs e)
		{
			// A completed event releases the wait in DoWork; every other event reports its percent
			// out of 100.
			if (e.Completed)
			{
				this.terminatedEvent.Set();
				return;
			}
			this.OnProgressChanged("STR_Op_BurningDisc", e.Percent, 100);
		}
	}
}
