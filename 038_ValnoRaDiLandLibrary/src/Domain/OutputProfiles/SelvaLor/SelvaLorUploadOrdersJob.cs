/*
 * Uploads transfer orders to the SelvaLor storage service. For each order, TransferOrder first
 * uploads the files in each subdirectory of the order directory. It then registers each
 * subdirectory as an order, using the profile's account and credentials. Before and after each
 * upload the service is asked whether the file exists with the same hash. This lets files already
 * present be skipped and confirms that new ones arrived. UploadFile posts the file with its hash,
 * account, order and name as a form over HTTPS. Form progress events drive the job's progress.
 */
using System;
using ValnoRa.DiLand.WebReferences;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.Base.Jobs;
using System.Collections.Generic;
using DevExpress.Xpo;
using System.Collections;
using ValnoRa.Base.IO;
using System.Net;
using ValnoRa.Base.Libraries;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor
{
	public class SelvaLorUploadOrdersJob : MultiStepTransferOrdersJob
	{
		#region constructors
		public SelvaLorUploadOrdersJob(ICollection<object> transferOrderKeys)
			: base(transferOrderKeys)
		{
		}

		#endregion

		#region methods

		protected override void TransferOrder(TransferOrder order)
		{
			var proxies = ProxyManager.GetProxies();
			var outputProfile = (SelvaLorOutputProfile)order.OutputProfile;
			Logger.Info("Upload contenuto directory");
			// Files go up before any RegisterOrder call, so each order's files are already stored
			// when it is registered.
			UploadDirectory(order.Directory, outputProfile.AccountCode);
			// One RegisterOrder call per subdirectory, using the folder name as Directory.
			foreach (var orderDirectory in order.Directory.GetDirectories())
			{
				var parameters = new ValnoRa.DiLand.WebReferences.RemoteServiceProxy.RegisterOrderInput
				{
					Account = outputProfile.AccountCode,
					UserName = outputProfile.UserName,
					Password = outputProfile.Password,
					Directory = orderDirectory.Name
				};
				proxies.RemoteService.RegisterOrder(parameters);
			}
		}
		protected override ValnoRa.DiLand.Library.Jobs.TransferOrderMode GetTransferOrderMode()
		{
			return TransferOrderMode.Internet;
		}

		private void UploadDirectory(DirectoryInfoEx directory, string account)
		{
			var proxies = ProxyManager.GetProxies();
			var remoteService = proxies.RemoteService;
			// The upload URI is fetched once per order and reused for every file.
			string originalUploadUri = remoteService.GetUploadOrderFileUri();
			foreach (var subdirectory in directory.GetDirectories())
			{
				CheckStatus();
				foreach (var file in subdirectory.GetFiles())
				{
					// Progress resets to 0 for each file and reaches 100 once that file is
					// handled. System files are skipped after the reset.
					ReportProgress(0, 100);
					if (!file.IsSystem)
					{
						CheckStatus();
						var hash = FileUtils.Hash(file.FullName);
						// The order name is the file's parent folder, meaning the subdirectory
						// being walked.
						var order = file.Parent.Name;
						var filename = file.Name;
						// The existence check with the hash lets a rerun skip files that are
						// already uploaded.
						if (!remoteService.OrderFileExists(account, order, filename, hash))
						{
							UploadFile(originalUploadUri: originalUploadUri, path: file.FullName, account: account, order: order, filename: filename);
							if (!remoteService.OrderFileExists(account: account, order: order, filename: filename, hash: hash))
							{
								throw new ApplicationException("File not sent correctly!");
							}
							else
							{
								// Only a failed upload stops the job. A failure to protect the
								// file is logged, and the transfer goes on.
								try
								{
									remoteService.ProtectOrderFile(account: account, order: order, filename: filename);
								}
								catch (Exception ex)
								{
									Logger.Error(ex);
								}
							}
						}
						ReportProgress(100, 100);
					}
				}
			}
		}

		private void UploadFile(string originalUploadUri, string path, string account, string order, string filename)
		{
			string uploadUri = originalUploadUri;
			uploadUri = uploadUri.Replace("http://", string.Empty);
			uploadUri = StringUtils.EnsurePrefix(uploadUri, "https://");
			Logger.Info("UploadFile", LogParams.Add("OriginalUploadUri", originalUploadUri).And("UploadUri", uploadUri).And("FileName", filename));
			HttpForm httpForm = new HttpForm(uploadUri);
			httpForm.SubmitProgressPercentageChanged += WhenHttpFormSubmitProgressPercentageChanged;
			var hash = FileUtils.Hash(path);
			httpForm.SetValue("hash", hash);
			httpForm.SetValue("account", account);
			httpForm.SetValue("order", order);
			httpForm.SetValue("filename", filename);
			httpForm.AttachFile("file", path);
			// Given to Submit, which can call CheckStatus during the post.
			var action = new Action(() =>
			{
				CheckStatus();
			});
			var response = httpForm.Submit(action);
			// The response is closed before its status is read; any status other than OK throws.
			response.Close();
			if (response.StatusCode != System.Net.HttpStatusCode.OK)
			{
				throw new ApplicationException("Risposta negativa da parte del servizio di storage durante il POST");
			}
			Logger.Info("OK");
		}

		private void WhenHttpFormSubmitProgressPercentageChanged(object sender, EventArgs e)
		{
			var form = (HttpForm)sender;
			ReportProgress(form.SubmitProgressPercentage, 100);
		}

		#endregion
	}
}
