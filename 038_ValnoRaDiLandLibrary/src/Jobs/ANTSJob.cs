/*
 * Sends an order's passport photo and signature through ANTSApiClient, authenticating with a
 * username and password, and can fill a caller's map with account details. OnExecute walks the
 * passport-photo lines and resizes the matching image and the signature into temporary JPEGs. It
 * sends them, stores the returned e-photo code on the order and commits right after each send.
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
	public class ANTSJob : Job
	{
		#region Variables

		private readonly object orderKey;
		private readonly string userName;
		private readonly string password;
		/// <summary>
		/// When not null, receives the photo counter, remaining credit and licence dates after each
		/// send.
		/// </summary>
		private readonly Dictionary<string, object> accountInfo;

		#endregion Variables

		#region Constructors

		public ANTSJob(object orderKey, string userName, string password, Dictionary<string, object> accountInfo)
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
			var client = new ANTSApiClient(userName, password);
			using (var temporaryContext = new TemporaryContext())
			{
				temporaryContext.GetDirectory();

				using (var unitOfWork = new UnitOfWork())
				{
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
											// The photo is fitted into 414x532 on a white
											// background at quality 92; the signature below gets
											// 521x134, each in its own temporary copy.
											ImagingUtils.Magick(photoFile.FullName, photoFile.FullName, new List<string>() { "-resize 414x532 -gravity center -background white -quality 92 -extent 414x532" });
											var signFile = temporaryContext.GetFile().GetFileWithChangedExtension(".jpg");
											order.EndUserSignatureFile.CopyTo(signFile.FullName, true);
											ImagingUtils.Magick(signFile.FullName, signFile.FullName, new List<string>() { "-resize 521x134 -gravity center -background white -quality 92 -extent 521x134" });
											var result = client.SendEPhoto(photoFile.FullName, signFile.FullName);
											order.SetOnlinePassportPhotoResult(result.EPhotoCode);
											// Committed right after the send and before the
											// account query, so a failure while reading user info
											// does not lose the stored e-photo code.
											unitOfWork.CommitChanges();
											if (accountInfo != null)
											{
												var userInfo = client.GetUserInfo();
												var unlimited = LocManager.GetString("S_Texts_Unlimited");
												accountInfo["S_ANTS_PhotoAntsCounter"] = userInfo.PhotoAntsCounter;
												// Every current licence writes the same keys, so
												// with several current licences the last one
												// enumerated wins; with none, only the photo counter
												// is set.
												foreach (var line2 in userInfo.Licenses.Where(x => x.IsCurrent))
												{
													// Unlimited credit or dates are shown as the
													// localized S_Texts_Unlimited text instead of a
													// number or date.
													if (line2.CreditUnlimited == true)
													{
														accountInfo["S_Texts_ANTS_NbPhoto"] = unlimited;
													}
													else
													{
														accountInfo["S_Texts_ANTS_NbPhoto"] = line2.CreditLeft;
													}
													if (line2.DateUnlimited == true)
													{
														accountInfo["S_Texts_ANTS_DateDebut"] = unlimited;
														accountInfo["S_Texts_ANTS_DateFin"] = unlimited;
													}
													else
													{
														// Dates use the short date pattern "d" of the
														// current culture.
														accountInfo["S_Texts_ANTS_DateDebut"] = line2.DateStart.ToString("d");
														accountInfo["S_Texts_ANTS_DateFin"] = line2.DateEnd.ToString("d");
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		#endregion Overrides
	}
}
