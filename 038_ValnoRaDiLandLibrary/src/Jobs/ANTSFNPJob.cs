/*
 * Sends an order's passport photo and the customer's signature to a remote e-photo service through
 * ANTSFNPApiClient, first registering the station when needed. OnExecute uses two units of work.
 * The first creates the station and saves the licence, agreement and station codes in Settings.
 * The second reads those saved values, sends each matching image, and records the returned
 * identifier and remaining photo count. Both images are resized into temporary JPEG files owned by
 * a TemporaryContext that lives for the whole run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using System.Windows;
using ValnoRa.Base.Utils;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Libraries;

namespace ValnoRa.DiLand.Library.Jobs
{
	public class ANTSFNPJob : Job
	{
		#region Variables

		/// <summary>
		/// Key passed to GetObjectByKey to reload the order inside this job's own unit of work.
		/// </summary>
		private readonly object orderKey;
		private readonly string stationCode;
		private readonly string token;
		/// <summary>
		/// Optional map from the caller; when not null, the remaining photo count is written into
		/// it under S_Texts_ANTS_NbPhoto.
		/// </summary>
		private readonly Dictionary<string, object> accountInfo;

		#endregion Variables

		#region Constructors

		public ANTSFNPJob(object orderKey, string stationCode, string token, Dictionary<string, object> accountInfo)
		{
			this.orderKey = orderKey;
			this.stationCode = stationCode;
			this.token = token;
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
			var client = new ANTSFNPApiClient(token);
			using (var temporaryContext = new TemporaryContext())
			{
				temporaryContext.GetDirectory();

				// Station creation is committed in its own unit of work, so the codes it stores
				// are already saved when the second unit of work below reads Settings again.
				using (var unitOfWork = new UnitOfWork())
				{
					var settings = Settings.GetSettings(unitOfWork);

					//create station if necessary
					if (string.Equals(settings.ANTSFNPStationCode, settings.ANTSFNPStationCodeOfLastCreateStation, StringComparison.OrdinalIgnoreCase) == false)
					{
						// Reached only when the stored station code differs, ignoring case, from
						// the code recorded at the last creation. The job's stationCode is then
						// recorded, so the next run skips this call unless the stored code
						// changes.
						var response = client.CreateStation(stationCode);
						settings.ANTSFNPLicenseCode = response.Licence;
						settings.ANTSFNPAgreementCode = response.AgreementCode;
						settings.ANTSFNPStationCodeOfLastCreateStation = stationCode;
						unitOfWork.CommitChanges();
					}
				}

				using (var unitOfWork = new UnitOfWork())
				{
					var settings = Settings.GetSettings(unitOfWork);
					var order = unitOfWork.GetObjectByKey<Order>(orderKey);
					if (order != null)
					{
						// Only lines whose product is flagged as a passport photo are considered;
						// an order with none reaches the commit unchanged.
						var passportPhotoLines = order.Lines.Where(x => x.Product != null && x.Product.IsPassportPhoto).ToList();
						if (passportPhotoLines.Any() == true)
						{
							foreach (var line in passportPhotoLines.Where(x => x.Product != null && x.Images.Count > 0))
							{
								foreach (var image in line.Images)
								{
									// Only the image whose FlexyImageRefId matches the order's
									// AlviVikOne reference is sent; two null references also match.
									if (string.Equals(image.FlexyImageRefId, order.AlviVikOneImageFlexyImageRefId, StringComparison.OrdinalIgnoreCase))
									{
										var file = image.GetOriginalImageFile();
										if (file.Exists == true)
										{
											// The exported image is forced to exactly 414x532
											// pixels: it is resized to fit, centered, padded with
											// white and written back over the same JPEG at quality
											// 92.
											var photoFile = temporaryContext.GetFile().GetFileWithChangedExtension(".jpg");
											image.ExportTo(photoFile.FullName);
											ImagingUtils.Magick(photoFile.FullName, photoFile.FullName, new List<string>() { "-resize 414x532 -gravity center -background white -quality 92 -extent 414x532" });
											// The signature gets the same treatment at 521x134, in
											// its own temporary file, so the stored signature file
											// is left as it was.
											var signFile = temporaryContext.GetFile().GetFileWithChangedExtension(".jpg");
											order.EndUserSignatureFile.CopyTo(signFile.FullName, true);
											ImagingUtils.Magick(signFile.FullName, signFile.FullName, new List<string>() { "-resize 521x134 -gravity center -background white -quality 92 -extent 521x134" });
											var result = client.SendEPhoto(photoFile.FullName, signFile.FullName, settings.ANTSFNPLicenseCode, settings.ANTSFNPStationCode, 
												settings.ANTSFNPAgreementCode);
											// These Settings and order changes are saved only by
											// the commit after the loops, so an exception during
											// any send leaves none of this run's results stored.
											settings.ANTSRemainingPhotosNumber = result.RemainingPhotosNumber;
											order.SetOnlinePassportPhotoResult(result.Identifier);
											if (accountInfo != null)
											{
												var unlimited = LocManager.GetString("S_Texts_Unlimited");
												accountInfo["S_Texts_ANTS_NbPhoto"] = result.RemainingPhotosNumber;
											}
										}
									}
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
