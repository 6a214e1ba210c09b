/*
 * Builds a status file for online passport photo services by writing the INI sections "ANTS" and
 * "UKePassport" into a temporary file, then moving that file onto the target path. OnExecute reads
 * the settings inside a unit of work and passes the same IniReader to AddANTS and then to
 * AddUKePassport. Each section records Enabled and, when enabled, the provider's credit and
 * validity data, ending with Error false, or Error true plus the exception text. Each section
 * catches its own exceptions, so a failure in one still lets the other section and the final move
 * run.
 */
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Libraries;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using Org.Mentalis.Files;
using System;
using System.Linq;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class DownloadOnlinePassportStatusJob : Job
    {
        #region Private Fields

        /// <summary>
        /// Destination path given to the constructor. It is not checked here and is only read when
        /// the job executes.
        /// </summary>
        private readonly string path;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Inizializza nuove istanza di <see cref="DownloadOnlinePassportStatusJob"/>.
        /// </summary>
        /// <param name="path">Percorso del file da generare.</param>
        public DownloadOnlinePassportStatusJob(string path)
        {
            this.path = path;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Esegue le istruzioni relative al tipo di <see cref="Domain.JobType"/> che implementa il lavoro in
        /// corso.
        /// </summary>
        protected override void OnExecute()
        {
            // Writes go to a temporary file, so the destination only changes at the final move. If
            // an exception escapes OnExecute first, for example while loading the settings, the
            // destination file is left as it was.
            FileInfoEx destFile = new FileInfoEx(path),
                       tempFile = destFile.GetTemporary(true);

            IniReader ini = new IniReader(tempFile.FullName);

            // The unit of work exists only to load the settings and is disposed once both sections
            // are written.
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                Settings settings = Settings.GetSettings(unitOfWork);

                AddANTS(settings, ini);
                AddUKePassport(settings, ini);
            }

            // Effettua il salvataggio del file.
            tempFile.MoveTo(destFile.FullName, true);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Writes the ANTS section by dispatching on the configured service. An ANTSService value
        /// that matches no case writes only Enabled, with no Error key.
        /// </summary>
        private void AddANTS(Settings settings, IniReader ini)
        {
            try
            {
                bool enabled = settings.ANTSEnabled;

                // Enabled is written before the check, so the file states whether the service is
                // active even when it is disabled.
                ini.Write("ANTS", "Enabled", enabled);

                if (!enabled)
                {
                    return;
                }

                switch (settings.ANTSService)
                {

                    case ANTSService.Easyephoto:
                        {
                            ANTSApiClient apiClient = new ANTSApiClient(settings.ANTSUserName, settings.ANTSPassword);

                            var userInfo = apiClient.GetUserInfo();

                            var unlimited = LocManager.GetString("S_Texts_Unlimited");

                            // Each readable public property of the user info with a non-null value
                            // becomes a key named after the property, holding its ToString text.
                            foreach (var p in userInfo.GetType().GetProperties().Where(x => x.CanRead))
                            {
                                object value = p.GetValue(userInfo, null);

                                if (value != null)
                                {
                                    ini.Write("ANTS", p.Name, value.ToString());
                                }
                            }

                            // Each current license writes the same keys in turn, so with several
                            // current licenses the last one is written last. With none, no credit
                            // or date keys are written.
                            foreach (ANTSApiClient.License license in userInfo.Licenses.Where(x => x.IsCurrent))
                            {
                                if (license.CreditUnlimited)
                                {
                                    ini.Write("ANTS", "CreditLeft", unlimited);
                                    ini.Write("ANTS", "Credit", unlimited);
                                }
                                else
                                {
                                    ini.Write("ANTS", "CreditLeft", license.CreditLeft);
                                    // The credit is "left/counter". For example, CreditLeft 40 and
                                    // PhotoAntsCounter 10 give "40/10".
                                    ini.Write("ANTS", "Credit", string.Join("/", license.CreditLeft, userInfo.PhotoAntsCounter));
                                }

                                if (license.DateUnlimited)
                                {
                                    ini.Write("ANTS", "DateStart", unlimited);
                                    ini.Write("ANTS", "DateEnd", unlimited);
                                }
                                else
                                {
                                    // The "d" format is the short date pattern of the current
                                    // culture.
                                    ini.Write("ANTS", "DateStart", license.DateStart.ToString("d"));
                                    ini.Write("ANTS", "DateEnd", license.DateEnd.ToString("d"));
                                }
                            }

                            ini.Write("ANTS", "Error", false);
                        }
                        break;

                    case ANTSService.Easyephotov2:
                        {
                            ANTSv2ApiClient apiClient = new ANTSv2ApiClient(settings.ANTSv2_UserName, settings.ANTSv2_Password);

                            var userInfo = apiClient.GetUserInfo();

                            var unlimited = LocManager.GetString("S_Texts_Unlimited");

                            foreach (var p in userInfo.GetType().GetProperties().Where(x => x.CanRead))
                            {
                                object value = p.GetValue(userInfo, null);

                                if (value != null)
                                {
                                    ini.Write("ANTS", p.Name, value.ToString());
                                }
                            }

                            // The v2 client marks current licenses with Current rather than
                            // IsCurrent.
                            foreach (ANTSv2ApiClient.License license in userInfo.Licenses.Where(x => x.Current))
                            {
                                if (license.UnlimitedCredit)
                                {
                                    ini.Write("ANTS", "CreditLeft", unlimited);
                                    ini.Write("ANTS", "Credit", unlimited);
                                }
                                else
                                {
                                    ini.Write("ANTS", "CreditLeft", license.CreditLeft);
                                    // The second number is the credit used across all licenses,
                                    // not only current ones. For example, licenses (Credit 100,
                                    // CreditLeft 40) and (50, 50) give 60 + 0, so the value is
                                    // "40/60".
                                    ini.Write("ANTS", "Credit", string.Join("/", license.CreditLeft, userInfo.Licenses.Sum(x => x.Credit - x.CreditLeft)));
                                }

                                if (license.UnlimitedDuration)
                                {
                                    ini.Write("ANTS", "DateStart", unlimited);
                                    ini.Write("ANTS", "DateEnd", unlimited);
                                }
                                else
                                {
                                    // If either date is null, .Value throws
                                    // InvalidOperationException. The outer catch then records
                                    // Error true for the section.
                                    ini.Write("ANTS", "DateStart", license.ActivationDate.Value.ToString("d"));
                                    ini.Write("ANTS", "DateEnd", license.ExpirationDate.Value.ToString("d"));
                                }
                            }

                            ini.Write("ANTS", "Error", false);
                        }
                        break;

                    case ANTSService.FNP:
                        {
                            ANTSFNPApiClient apiClient = new ANTSFNPApiClient(settings.ANTSFNPToken);

                            var unlimited = LocManager.GetString("S_Texts_Unlimited");

                            var licence = apiClient.InfoLicence(settings.ANTSFNPLicenseCode);

                            // The FNP services write only CreditLeft and, when an end date exists,
                            // DateEnd. They write no Credit or DateStart.
                            ini.Write("ANTS", "CreditLeft", licence.PhotosNumber);

                            if (licence.EndDate.HasValue)
                            {
                                ini.Write("ANTS", "DateEnd", licence.EndDate.Value.ToString("d"));
                            }

                            ini.Write("ANTS", "Error", false);
                        }
                        break;

                    case ANTSService.FNPv2:
                        {
                            ANTSFNPv2ApiClient apiClient = new ANTSFNPv2ApiClient(settings.ANTSFNPv2_ApiToken);

                            var unlimited = LocManager.GetString("S_Texts_Unlimited");

                            // The v2 FNP client reads the credit by pairing key instead of by
                            // license code.
                            var licence = apiClient.CreditInformation(settings.ANTSFNPv2_PairingKey);

                            ini.Write("ANTS", "CreditLeft", licence.RemainingPhotosNumber);

                            if (licence.EndDateValidity.HasValue)
                            {
                                ini.Write("ANTS", "DateEnd", licence.EndDateValidity.Value.ToString("d"));
                            }

                            ini.Write("ANTS", "Error", false);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Keys written before the failure, such as Enabled, stay in the file. The
                // exception's ToString text, including its stack trace, goes under Exception.
                ini.Write("ANTS", "Error", true);
                ini.Write("ANTS", "Exception", ex.ToString());
            }
        }

        /// <summary>
        /// Writes the UKePassport section by running a helper process to activate the stored
        /// license code and recording the credit and dates it returns.
        /// </summary>
        private void AddUKePassport(Settings settings, IniReader ini)
        {
            try
            {
                bool enabled = settings.UKePassportEnabled;

                ini.Write("UKePassport", "Enabled", enabled);

                if (!enabled)
                {
                    return;
                }

                // The helper process is started before the activation call and stopped in the
                // finally block. It is therefore stopped even when activation throws, and that
                // exception still reaches the outer catch.
                UKePassportPipeProcess ukepassProcess = new UKePassportPipeProcess();

                ukepassProcess.Start();

                try
                {
                    var result = ukepassProcess.ActivateLicense(settings.UKePassportLicenseCodeProtected);

                    ini.Write("UKePassport", "CreditLeft", result.PhotosLeft);
                    // For example, PhotosLeft 5 and PhotosContracted 20 give "5/20".
                    ini.Write("UKePassport", "Credit", string.Join("/", result.PhotosLeft, result.PhotosContracted));
                    // The dates are passed to Write as returned, without the "d" formatting used
                    // in the ANTS section.
                    ini.Write("UKePassport", "DateStart", result.ContractDate);
                    ini.Write("UKePassport", "DateEnd", result.ExpirationDate);
                }
                finally
                {
                    ukepassProcess.Stop();
                }

                // This is reached only after both activation and Stop succeed. If Stop throws, the
                // catch records Error true instead.
                ini.Write("UKePassport", "Error", false);
            }
            catch (Exception ex)
            {
                ini.Write("UKePassport", "Error", true);
                ini.Write("UKePassport", "Exception", ex.ToString());
            }
        }

        #endregion
    }
}
