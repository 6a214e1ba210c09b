/*
 * Uploads an order's passport photo through a UKePassportPipeProcess and records the returned
 * photo code on the order. The process is started, the license code is activated to get a license
 * ID, and the order is loaded by key in its own unit of work. In each passport-product line, only
 * images whose reference matches the order's AlviVikOne image reference are exported to a
 * temporary .jpg and uploaded. If an accountInfo dictionary is given, it is then filled with the
 * license's photo counts and contract dates. The process is stopped in every case, including
 * failures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Jobs;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.Base.IO;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class UKePassportJob : Job
    {
        private readonly Dictionary<string, object> accountInfo;
        private readonly string licenseCode;
        private readonly object orderKey;

        public UKePassportJob(object orderKey, string licenseCode, Dictionary<string, object> accountInfo)
        {
            this.orderKey = orderKey;
            this.licenseCode = licenseCode;
            this.accountInfo = accountInfo;
        }

        /// <summary>
        /// The job reports neither cancellation nor progress, so it runs to the end or fails.
        /// </summary>
        public override bool CancellationSupported
        {
            get { return false; }
        }

        public override bool ProgressSupported
        {
            get { return false; }
        }

        protected override void OnExecute()
        {
            var pipeProcess = new UKePassportPipeProcess();

            pipeProcess.Start();
            try
            {
                var licenseID = pipeProcess.ActivateLicense(licenseCode).LicenseID;

                // The exported .jpg copies are created inside this temporary context, which is
                // disposed once the unit of work finishes.
                using (var tmp = new TemporaryContext())
                {
                    var tmpDir = tmp.GetDirectory();

                    // Changes made through SetOnlinePassportPhotoResult and SetOnlinePassportData
                    // are committed in this unit of work.
                    using (var uow = new UnitOfWork())
                    {
                        var order = uow.GetObjectByKey<Order>(orderKey);
                        // An unknown order key uploads nothing, but the empty unit of work is
                        // still committed.
                        if (order != null)
                        {
                            var orderlines = order.Lines.Where(x => x.Product != null && x.Product.IsPassportPhoto).ToList();
                            foreach (var orderLine in orderlines)
                            {
                                if (orderLine.Product != null && orderLine.Images.Count > 0)
                                {
                                    foreach (var orderLineImage in orderLine.Images)
                                    {
                                        // Only images whose reference matches the order's
                                        // AlviVikOne image reference, ignoring case, are uploaded.
                                        // The others in a passport line are skipped.
                                        if (string.Equals(orderLineImage.FlexyImageRefId, order.AlviVikOneImageFlexyImageRefId, StringComparison.OrdinalIgnoreCase))
                                        {
                                            var originalImageFile = orderLineImage.GetOriginalImageFile();

                                            if (originalImageFile.Exists)
                                            {
                                                var destinationFile = tmp.GetFile().GetFileWithChangedExtension(".jpg");
                                                orderLineImage.ExportTo(destinationFile.FullName);

                                                // With several matching images, each upload sets the
                                                // result on the order again, in line and image
                                                // order.
                                                var result = pipeProcess.Upload(licenseID, destinationFile.FullName);
                                                order.SetOnlinePassportPhotoResult(result.PhotoCode);
                                                order.SetOnlinePassportData("PhotoCodeExpirationDate", result.PhotoCodeExpirationDate);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // An exception during export or upload skips this commit, so no photo code
                        // from this run is saved.
                        uow.CommitChanges();
                    }
                }

                // The license is queried only when a dictionary was passed, and after the order
                // changes are committed.
                if (accountInfo != null)
                {
                    var licenseInfo = pipeProcess.GetLicenseInfo(licenseID);
                    accountInfo["S_Texts_ANTS_NbPhoto"] = licenseInfo.PhotosLeft;
                    accountInfo["S_ANTS_PhotoAntsCounter"] = licenseInfo.PhotosContracted;
                    accountInfo["S_Texts_ANTS_DateDebut"] = licenseInfo.ContractDate;
                    accountInfo["S_Texts_ANTS_DateFin"] = licenseInfo.ExpirationDate;
                }
            }
            finally
            {
                pipeProcess.Stop();
            }
        }
    }
}
