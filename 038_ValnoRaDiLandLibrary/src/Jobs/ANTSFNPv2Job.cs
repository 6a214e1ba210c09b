/*
 * Sends an order's passport photo and signature as JPEG 2000 files through ANTSFNPv2ApiClient,
 * after making sure the portal login and station pairing are current. VerifyAuthentication logs in
 * and pairs only when the username, password and station code differ from the last saved
 * combination. It stores the token, agreement, station code and pairing key in Settings. OnExecute
 * calls it first, then builds a client from the saved token. It gives each passport-photo line a
 * persistent e-photo code, sends the matching image and reads back the remaining credit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Imaging;
using System.Windows;
using ValnoRa.Base.Utils;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Libraries;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;

namespace ValnoRa.DiLand.Library.Jobs
{
	public class ANTSFNPv2Job : Job
	{
		#region Variables

		private readonly object orderKey;
		private readonly string username;
		private readonly string password;
		private readonly string stationCode;
		private readonly Dictionary<string, object> accountInfo;

		#endregion Variables

		#region Constructors

		public ANTSFNPv2Job(object orderKey, string username, string password, string stationCode, Dictionary<string, object> accountInfo)
		{
			this.orderKey = orderKey;
			this.username = username;
			this.password = password;
			this.stationCode = stationCode;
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

        /// <summary>
        /// Public and static, so it can run without a job; it commits its own unit of work, so the
        /// token and pairing key are saved before OnExecute opens the next one.
        /// </summary>
        public static void VerifyAuthentication(string username, string password, string stationCode)
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var settings = Settings.GetSettings(unitOfWork);

                //create station if necessary
                var oldCredentials = username + password + stationCode;
                // The three values are concatenated into one comparison string. For user "ab",
                // password "cd" and station "42" it is "abcd42", so a change to any of them
                // triggers a new login and pairing.
                if (settings.ANTSFNPv2_OldCredentials != oldCredentials)
                {
                    var client = new ANTSFNPv2ApiClient();
                    var response = client.PortailAuthentication(username, password);
                    settings.ANTSFNPv2_OldCredentials = oldCredentials;
                    settings.ANTSFNPv2_ApiToken = response.ApiToken;
                    settings.ANTSFNPv2_Agreement = response.Agreement;
                    // Every printer returned by IxvonoHelper is reported to the pairing call. Name
                    // and serial are joined by a comma and printers are separated by semicolons,
                    // giving "P1,S1;P2,S2" for two printers.
                    var printers = IxvonoHelper.GetPrinters(IxvonoPrinterType.All);
                    var devices = string.Join(";", printers.Select(x => string.Join(",", x.ReadableDeviceName, x.SerialNumber)));
                    var response2 = client.PairStation(stationCode, devices);
                    settings.ANTSFNPv2_StationCode = response2.Code;
                    settings.ANTSFNPv2_PairingKey = response2.PairingKey;
                    unitOfWork.CommitChanges();
                }
            }
        }

		protected override void OnExecute()
		{
			var client = new ANTSFNPv2ApiClient();
			using (var temporaryContext = new TemporaryContext())
			{
				temporaryContext.GetDirectory();
                VerifyAuthentication(username, password, stationCode);

				using (var unitOfWork = new UnitOfWork())
				{
					var settings = Settings.GetSettings(unitOfWork);
					// The client is rebuilt from the token that VerifyAuthentication has committed
					// by this point.
					client = new ANTSFNPv2ApiClient(settings.ANTSFNPv2_ApiToken);
					var order = unitOfWork.GetObjectByKey<Order>(orderKey);
					if (order != null)
					{
						var passportPhotoLines = order.Lines.Where(x => x.Product != null && x.Product.IsPassportPhoto).ToList();
						if (passportPhotoLines.Any() == true)
						{
							foreach (var line in passportPhotoLines.Where(x => x.Product != null && x.Images.Count > 0))
							{
								foreach (var image in line.Images)
								{
									if (string.Equals(image.FlexyImageRefId, order.AlviVikOneImageFlexyImageRefId, StringComparison.OrdinalIgnoreCase))
									{
										var file = image.GetOriginalImageFile();
										if (file.Exists == true)
										{
											var photoFile = temporaryContext.GetFile().GetFileWithChangedExtension(".jpg");
											image.ExportTo(photoFile.FullName);
											// Each conversion reads the exported .jpg and writes a
											// separate .jp2 beside it, with alpha removed and a
											// fixed jp2 rate. The photo is fitted to 414x532 on
											// white and the signature to 521x134.
											var photoFile2 = photoFile.GetFileWithChangedExtension(".jp2");
											ImagingUtils.Magick(photoFile.FullName, photoFile2.FullName, new List<string>() { "-resize 414x532 -gravity center -background white -extent 414x532 -define jp2:rate=16 -alpha off" });
											var signFile = temporaryContext.GetFile().GetFileWithChangedExtension(".jpg");
											order.EndUserSignatureFile.CopyTo(signFile.FullName, true);
											var signFile2 = signFile.GetFileWithChangedExtension(".jp2");
											ImagingUtils.Magick(signFile.FullName, signFile2.FullName, new List<string>() { "-resize 521x134 -gravity center -background white -extent 521x134 -define jp2:rate=55 -alpha off" });
                                            // The e-photo code is built from the station code,
                                            // agreement and current time only when the line has
                                            // none. It is committed at once, so a later run after
                                            // a failed send reuses this line's code instead of
                                            // building a new one.
                                            if(StringUtils.IsNullOrEmpty(line.ANTSFNPEPhotoCode) == true)
                                            {
                                                line.ANTSFNPEPhotoCode = client.BuildEPhotoIdentifier(settings.ANTSFNPv2_StationCode, settings.ANTSFNPv2_Agreement, DateTime.Now);
                                                unitOfWork.CommitChanges();
                                            }
                                            // The send and the credit query both identify the
                                            // station by its pairing key; the remaining count
                                            // comes from CreditInformation, not from the send
                                            // result.
                                            var result = client.SendEPhoto(photoFile2.FullName, signFile2.FullName, line.ANTSFNPEPhotoCode, settings.ANTSFNPv2_PairingKey);
                                            var result2 = client.CreditInformation(settings.ANTSFNPv2_PairingKey);
                                            settings.ANTSRemainingPhotosNumber = result2.RemainingPhotosNumber;
											order.SetOnlinePassportPhotoResult(result.Identifier);
                                            if (accountInfo != null)
                                            {
                                                var unlimited = LocManager.GetString("S_Texts_Unlimited");
                                            }
										}
									}
								}
							}
                        }
					}
                    // Saves the remaining count and the photo result set on the order; the e-photo
                    // code was saved earlier, right after it was built.
                    unitOfWork.CommitChanges();
				}
			}
		}

		#endregion Overrides
	}
}
