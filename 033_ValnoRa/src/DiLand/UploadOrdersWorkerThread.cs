using System;
using System.IO;
using ValnoRa.Common;
using ValnoRa.Common.Threading;
using Rebex.Net;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Uploads orders over FTP, trying each account up to three times. Files are written under
	/// temporary names and renamed afterwards, so the receiver never picks up a partial file.
	/// </summary>
	public sealed class UploadOrdersWorkerThread : TransferOrdersWorkerThread
	{
		private const string tempPrefix = "temp_";

		private Rebex.Net.Ftp ftp = null;
		private bool resumeUploadEnabled = true;
		private FtpAccountInfo[] ftpAccounts = null;
		private long bytesTransferred = 0;
		private bool restartBytesTransferred = false;

		private string GetTempRemoteFileName()
		{
			return tempPrefix + Convert.ToString(Guid.NewGuid()) + ".tmp";
		}

		public UploadOrdersWorkerThread(string srcPath, bool resumeUploadEnabled, FtpAccountInfo[] ftpAccounts) : base(srcPath)
		{
			this.resumeUploadEnabled = resumeUploadEnabled;
			this.ftpAccounts = ftpAccounts;
		}

		public UploadOrdersWorkerThread(string srcPath, bool onlyCompressed, int delay, bool resumeUploadEnabled, FtpAccountInfo[] ftpAccounts) :
			base(srcPath, onlyCompressed, delay)
		{
			this.resumeUploadEnabled = resumeUploadEnabled;
			this.ftpAccounts = ftpAccounts;
		}

		protected override string GetOperation()
		{
			return "STR_Op_SendingOrders";
		}

		protected override bool TryForceSafeTerminateBeforeAbort()
		{
			return true;
		}

		protected override void ForceSafeTerminateOperations()
		{
			if (ftp != null)
			{
				ftp.Abort();
			}
		}

		protected override void DoWork()
		{
			bool abortConnection = false;
			Exception lastException = null;

			foreach (FtpAccountInfo ftpAccount in ftpAccounts)
			{
				// Each retry reconnects and runs the whole order loop again. Orders already marked
				// transferred are skipped, and files already on the server are not re-sent.
				for (int retry = 0; retry < 3; retry++)
				{
					CheckForCancel();
					abortConnection = false;
					try
					{
						ftp = FtpHelper.ConnectToFtp(ftpAccount, false);
						try
						{
							// Set before each run so the first progress event resets the byte
							// counter.
							restartBytesTransferred = true;
							ftp.TransferProgress += new FtpTransferProgressEventHandler(ftp_TransferProgress);
							base.DoWork();
						}
						finally
						{
							ftp.Disconnect();
						}
					}
					catch (Exception ex)
					{
						abortConnection = true;
						if (lastException == null)
						{
							lastException = ex;
						}
					}

					// The first successful pass through all orders ends the work without trying
					// the other accounts.
					if (!abortConnection)
					{
						return;
					}
				}
			}
			// A questo punto non siamo riusciti ad inviare nessun ordine a nessun FTP
			if (lastException != null)
			{
				// Rilanciamo l'errore
				throw lastException;
			}
		}

		private void DeleteTempFiles()
		{
			// Removes leftovers named temp_ in the current remote folder, which are uploads that
			// never reached their rename.
			FtpList list = ftp.GetList();
			foreach (FtpItem item in list)
			{
				if (item.IsFile && item.Name.StartsWith(tempPrefix))
				{
					ftp.DeleteFile(item.Name);
				}
			}
		}

		private void UploadOrContinuePendingFile(string filePath)
		{
			string destFileName = Path.GetFileName(filePath);
			// The pending name is fixed per file, unlike GetTempRemoteFileName, so a later attempt
			// can find it and resume. For example order.zip becomes order.tmp.
			string destFileNameTemp = Path.ChangeExtension(destFileName, ".tmp");
			using (Stream stream = File.OpenRead(filePath))
			{
				long restartPos = 0;
				// c'è un file pending sul server registriamo la quantità di byte
				// inviati e cerchiamo di riprendere da quel punto
				if (ftp.FileExists(destFileNameTemp)) // FileExists funzione anche con i file temp
				{
					restartPos = ftp.GetFileLength(destFileNameTemp);
					bytesTransferred += restartPos;
				}
				// When the remote temp file is already complete, nothing is sent and only the
				// rename runs.
				if (restartPos < stream.Length)
				{
					stream.Seek(restartPos, SeekOrigin.Begin);
					// PutFile with restartPos appends from that offset on the server, so the local
					// stream must be positioned at the same offset.
					ftp.PutFile(stream, destFileNameTemp, restartPos, -1);
				}
			}
			ftp.Rename(destFileNameTemp, destFileName);
		}

		protected override void TransferOrderFile(OrderInfo orderInfo)
		{
			Log("Inizio invio di {0}", orderInfo.Number);

			string orderFilePath = orderInfo.ZipPath;
			string remoteFilename = Path.GetFileName(orderFilePath);
			// Non inviare file già presenti sul server
			FtpList ftpFiles = ftp.GetList();

			if (!FtpHelper.ContainsFile(ftpFiles, remoteFilename))
			{
				CheckForCancel();
				if (resumeUploadEnabled)
				{
					UploadOrContinuePendingFile(orderFilePath);
				}
				else
				{
					// Notifichiamo l'invio al ricevitore facendo creare il file con l'estensione .tmp
					string tmpRemoteZipPath = GetTempRemoteFileName();
					ftp.PutFile(orderFilePath, tmpRemoteZipPath);
					ftp.Rename(tmpRemoteZipPath, remoteFilename);
				}

				Log("{0} inviato", orderInfo.Number);
			}
			else
			{
				Log("{0} già presente sul server", orderInfo.Number);
				IncProgressValue(CommonHelper.GetFileSize(orderFilePath));
			}
		}
		
		protected override void TransferOrderFolder(OrderInfo orderInfo)
		{
			Log("Inizio invio di {0}", orderInfo.Number);
			
			string orderPath = orderInfo.OrderPath;
			DirectoryInfo dir = new DirectoryInfo(orderPath);
			// Non inviare file già presenti sul server
			FtpList ftpFiles = ftp.GetList();
			if (!FtpHelper.ContainsDirectory(ftpFiles, dir.Name))
			{
				CheckForCancel();
				string ext = dir.Extension;
				// Replace changes every occurrence of the extension in the name, not only the
				// trailing one. An empty extension appends .TMP to the name instead.
				string tempDir = ext.Length > 0 ? dir.Name.Replace(ext, ".TMP") : dir.Name + ".TMP";
				bool directoryAlreadyExists = FtpHelper.ContainsDirectory(ftpFiles, tempDir);
				
				// Creo la directory temporanea se non già esistente
				if (!directoryAlreadyExists)
				{
					ftp.CreateDirectory(tempDir);
				}
				// All later uploads, listing and DeleteTempFiles act inside the temp folder until
				// the directory is changed back.
				ftp.ChangeDirectory(tempDir);

				// Carico nella directory temporanea
				FtpList tempDirFtpFiles = ftp.GetList();
				foreach (string fileName in Directory.GetFiles(dir.FullName))
				{
					CheckForCancel();
					// ContainsFile compares only the file-name part of the full local path.
					if (!FtpHelper.ContainsFile(tempDirFtpFiles, fileName))
					{
						string remoteFilename = Path.GetFileName(fileName);
						string tmpRemoteFilename = GetTempRemoteFileName();
						ftp.PutFile(fileName, tmpRemoteFilename);
						ftp.Rename(tmpRemoteFilename, remoteFilename);
					}
					else
					{
						IncProgressValue(CommonHelper.GetFileSize(fileName));
					}
				}
				DeleteTempFiles();

				// Rinomino directory temporanea
				ftp.ChangeDirectory("..");
				string destDirName = tempDir.Replace(".TMP", ext);
				// The rename back to the real extension happens only after every file is in place,
				// which marks the folder as complete.
				ftp.Rename(tempDir, destDirName);
				Log("{0} inviato", orderInfo.Number);
			}
			else
			{
				Log("{0} già presente sul server", orderInfo.Number);
				IncProgressValue(CommonHelper.GetDirectorySize(dir.FullName));
			}
		}

		private void ftp_TransferProgress(object sender, FtpTransferProgressEventArgs e)
		{
			// Aborting from the progress callback stops a long upload as soon as termination is
			// requested.
			if (MarkedForTerminate)
			{
				ftp.Abort();
			}
			else
			{
				if (restartBytesTransferred)
				{
					// In caso di comando REST il primo messaggio dei byte
					// trasferiti è relativo alla posizione da dove inizia l'upload
					restartBytesTransferred = false;
					bytesTransferred = 0;
				}
				bytesTransferred += e.BytesSinceLastEvent;
				// The counter holds the cumulative bytes of the current upload, and
				// IncDiffProgressValue receives the total in KB. For example 5,242,880 bytes gives
				// 5120.
				int progressSize = Convert.ToInt32(bytesTransferred / 1024);
				IncDiffProgressValue(progressSize);
			}
		}

		protected override void DisposeManagedResources()
		{
			try
			{
				if (ftp != null)
				{
					ftp.Dispose();
				}
			}
			finally
			{
				base.DisposeManagedResources();
			}
		}

		protected override bool IsZipRequiredForTransfer()
		{
			return true;
		}

		protected override int GetTransferredMode() { return 1; }
	}
}
