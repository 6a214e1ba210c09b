using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Libraries;

namespace ValnoRa.DiLand.Library.Jobs
{
	/// <summary>
	/// Second e-photo send: asks the service for the photo's code, then sends the photo and the
	/// signature as JPEG 2000 for an identity document.
	/// </summary>
	public class ANTSv2Job : Job
	{
		#region Variables

		/// <summary>
		/// The service's usage of the photo: 1 driving licences, 2 identity cards and passports.
		/// </summary>
		private const int IdentityDocumentUsage = 2;

		private readonly object orderKey;
		private readonly string userName;
		private readonly string password;
		private readonly Dictionary<string, object> accountInfo;

		#endregion Variables

		#region Constructors

		public ANTSv2Job(object orderKey, string userName, string password, Dictionary<string, object> accountInfo)
		{
			this.orderKey = orderKey;
			this.userName = userName;
			this.password = password;
			this.accountInfo = accountInfo;
		}

		#endregion Constructors

		#region Overrides

		public override bool CancellationSupported
		{
			get
			{
				return false;
			}
		}

		public override bool ProgressSupported
		{
			get
			{
				return false;
			}
		}

		protected override void OnExecute()
		{
			var client = new ANTSv2ApiClient(userName, password);
			using (var temporaryContext = new TemporaryContext())
			{
				temporaryContext.GetDirectory();

				using (var unitOfWork = new UnitOfWork())
				{
					var order = unitOfWork.GetObjectByKey<Order>(orderKey);
					if (order == null)
					{
						return;
					}
					foreach (var line in order.Lines.Where(x => x.Product != null && x.Product.IsPassportPhoto && x.Images.Count > 0))
					{
						foreach (var image in line.Images.Where(x => string.Equals(x.FlexyImageRefId, order.AlviVikOneImageFlexyImageRefId, StringComparison.OrdinalIgnoreCase) && x.GetOriginalImageFile().Exists))
						{
							var photoFile = temporaryContext.GetFile().GetFileWithChangedExtension(".jpg");
							image.ExportTo(photoFile.FullName);
							var photoFile2 = photoFile.GetFileWithChangedExtension(".jp2");
							ImagingUtils.Magick(photoFile.FullName, photoFile2.FullName, new List<string>() { "-resize 414x532 -gravity center -background white -extent 414x532 -define jp2:rate=16 -alpha off" });
							var signFile = temporaryContext.GetFile().GetFileWithChangedExtension(".jpg");
							order.EndUserSignatureFile.CopyTo(signFile.FullName, true);
							var signFile2 = signFile.GetFileWithChangedExtension(".jp2");
							ImagingUtils.Magick(signFile.FullName, signFile2.FullName, new List<string>() { "-resize 521x134 -gravity center -background white -extent 521x134 -define jp2:rate=55 -alpha off" });
							var result = client.SendEPhoto(IdentityDocumentUsage, photoFile2.FullName, signFile2.FullName, client.GenerateEPhotoIdentifier());
							order.SetOnlinePassportPhotoResult(result.AntsCode);
							if (accountInfo != null)
							{
								var unlimited = LocManager.GetString("S_Texts_Unlimited");
								foreach (var license in client.GetUserInfo().Licenses.Where(x => x.Current))
								{
									accountInfo["S_Texts_ANTS_NbPhoto"] = license.UnlimitedCredit ? (object)unlimited : license.CreditLeft;
									accountInfo["S_Texts_ANTS_DateDebut"] = license.UnlimitedDuration || license.ActivationDate == null ? unlimited : license.ActivationDate.Value.ToString("d");
									accountInfo["S_Texts_ANTS_DateFin"] = license.UnlimitedDuration || license.ExpirationDate == null ? unlimited : license.ExpirationDate.Value.ToString("d");
								}
							}
						}
					}
					unitOfWork.CommitChanges();
				}
			}
		}

		#endregion Overrides
	}
}
