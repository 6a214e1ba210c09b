/*
 * Declares the persisted configuration properties of AppSettings, plus helper methods that derive
 * values from them. Each property carries a DefaultValue and a DomainField attribute giving a
 * resource key or literal label, a field type and optional flags such as RequiresReboot,
 * DiLandOnly or FeatureName, and some also carry Encrypted or IgnoreAttribute. WiFiMode and
 * TicketChannel have explicit setters that raise change notifications. The methods read these
 * settings together with other members of the class, such as OrderConfirmationMode, the Solnovex
 * values, the EventMode quantities and the shutdown times. They compute payment visibility,
 * correction steps, the available credit card payment types, a quality factor, a store identifier,
 * a per-day shutdown time and tag membership.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Modules.Solnovex;

namespace ValnoRa.DiLand.WindowsApp
{
    public partial class AppSettings : FileSettingsBase, IValidable, IDomainFieldsController, ISessionProvider
    {
        /// <summary>
        /// The field type is Seconds, so the default of 180 means three minutes.
        /// </summary>
        [DefaultValue(180)]
        [DomainField("S_Config_Settings_Timeout", "S_Config_Settings_Timeout_Help", DomainFieldType.Seconds)]
        public int Timeout { get; set; }

        [DefaultValue(true)]
        [DomainField("S_Config_Settings_SupportsRedEyes", "S_Config_Settings_SupportsRedEyes_Help", DomainFieldType.Boolean)]
        public bool SupportsRedEyes { get; set; }
        
        [DefaultValue(true)]
        [DomainField("S_Config_Settings_SupportsFineRotation", "S_Config_Settings_SupportsFineRotation_Help", DomainFieldType.Boolean)]
        public bool SupportsFineRotation { get; set; }
        
        [DefaultValue(true)]
        [DomainField("S_Config_Settings_SupportsAutoCorrections", "S_Config_Settings_SupportsAutoCorrections_Help", DomainFieldType.Boolean)]
        public bool SupportsAutoCorrections { get; set; }

        /// <summary>
        /// RequiresReboot marks this field as taking effect only after the application restarts.
        /// </summary>
        [DefaultValue(false)]
        [DomainField("S_Config_Settings_SupportsBatchPrinting", DomainFieldType.Boolean, RequiresReboot = true)]
        public bool SupportsBatchPrinting { get; set; }

        /// <summary>
        /// Unlike its neighbours, this field has no help key and is flagged DiLandOnly.
        /// </summary>
        [DefaultValue(true)]
        [DomainField("S_Config_Settings_SupportsAutoCorrectionsForAll", DomainFieldType.Boolean, DiLandOnly = true)]
        public bool SupportsAutoCorrectionsForAll { get; set; }
                
        [DefaultValue(true)]
        [DomainField("S_Config_Settings_SupportsManualCorrections", "S_Config_Settings_SupportsManualCorrections_Help", DomainFieldType.Boolean)]
        public bool SupportsManualCorrections { get; set; }
                
        [DefaultValue(true)]
        [DomainField("S_Config_Settings_SupportsEffects", "S_Config_Settings_SupportsEffects_Help", DomainFieldType.Boolean)]
        public bool SupportsEffects { get; set; }
                
        [DefaultValue(true)]
        [DomainField("S_Config_Settings_SupportsTexts", DomainFieldType.Boolean)]
        public bool SupportsTexts { get; set; }

        [DefaultValue(true)]
        [DomainField("S_Config_Settings_SupportsAddDateStamp", DomainFieldType.Boolean, FeatureName = "SupportsAddDateStamp")]
        public bool SupportsAddDateStamp { get; set; }

        [DefaultValue(true)]
        [DomainField("S_Config_Settings_SupportsOrderWithMoreThanOneOutputProfile", DomainFieldType.Boolean, ImplementationDate = "2018-04")]
        public bool SupportsOrderWithMoreThanOneOutputProfile { get; set; }

        [DefaultValue(true)]
        [DomainField("S_Config_Settings_SupportsOrderWithMoreThanOneProduct", DomainFieldType.Boolean, ImplementationDate = "2018-04")]
        public bool SupportsOrderWithMoreThanOneProduct { get; set; }

        [DefaultValue(true)]
        [DomainField("S_Config_Settings_SupportsPaperMediaTypeSelection", DomainFieldType.Boolean, ImplementationDate = "2022-03")]
        public bool SupportsPaperMediaTypeSelection { get; set; }

        [DefaultValue(false)]
        [DomainField("S_Config_Settings_SupportsMultiLanguageConfiguration", "S_Config_Settings_SupportsMultiLanguageConfiguration_Help", DomainFieldType.Boolean)]
        public bool SupportsMultiLanguageConfiguration { get; set; }

        /// <summary>
        /// Has no DefaultValue attribute, unlike the surrounding flags. SumUpParametersVisible
        /// reads it.
        /// </summary>
        [DomainField("S_Config_Settings_SupportsLocalPayment", DomainFieldType.Boolean, ImplementationDate = "2021-08")]
        public bool SupportsLocalPayment { get; set; }

        [DefaultValue(true)]
        [DomainField("S_Config_Settings_UsbDeviceEnabled", "S_Config_Settings_UsbDeviceEnabled_Help", DomainFieldType.Boolean)]
        public bool UsbDeviceEnabled { get; set; }
        
        [DefaultValue(false)]
        [DomainField("S_Config_Settings_WaitForPendingOperationsBeforeShutdown", "S_Config_Settings_WaitForPendingOperationsBeforeShutdown_Help", DomainFieldType.Boolean)]
        public bool WaitForPendingOperationsBeforeShutdown { get; set; }
        
        [DefaultValue(true)]
        [DomainField("S_Config_Settings_WiaDeviceEnabled", "S_Config_Settings_WiaDeviceEnabled_Help", DomainFieldType.Boolean)]
        public bool WiaDeviceEnabled { get; set; }
        
        /// <summary>
        /// These device flags use a literal label as the DomainField text instead of an S_ resource
        /// key.
        /// </summary>
        [DefaultValue(true)]
        [DomainField("Windows Phone", DomainFieldType.Boolean)]
        public bool WindowsPhoneCablesEnabled { get; set; }

        [DefaultValue(true)]
        [DomainField("S_Config_Settings_WindowsPhoneDeviceEnabled", DomainFieldType.Boolean)]
        public bool WindowsPhoneDeviceEnabled { get; set; }

        [DefaultValue(true)]
        [DomainField("Use Apple as WPD", DomainFieldType.Boolean)]
        public bool UseAppleDevicesAsWPD { get; set; }
        
        [DefaultValue(true)]
        [DomainField("S_PhotoSources_WiFiWithApp", DomainFieldType.Boolean)]
        public bool WiFiWithAppEnabled { get; set; }


        /// <summary>
        /// The default refers to the enum through its fully qualified name, because the property
        /// has the same name as its type.
        /// </summary>
        [DefaultValue(ValnoRa.DiLand.WindowsApp.WiFiMode.Normal)]
        [DomainField("S_Config_Settings_WiFiMode", "S_Config_Settings_WiFiMode_Help", DomainFieldType.WiFiMode)]
        public WiFiMode WiFiMode
        {
            get
            {
                return _wiFiMode;
            }
            set
            {
                // Every assignment stores the value and then calls OnFieldsChanged, even when the
                // value is the same. Auto-properties in this file raise no such call.
                _wiFiMode = value;
                OnFieldsChanged();
            }
        }

        [DefaultValue("")]
        [DomainField("S_Config_Settings_WiFiPassword", DomainFieldType.String)]
        public string WiFiPassword { get; set; }

        [DefaultValue("")]
        [DomainField("S_Config_Settings_WiFiName", DomainFieldType.String)]
        public string WiFiName { get; set; }

        [DefaultValue("")]
        [DomainField("S_Config_Settings_WiFiIpAddress", DomainFieldType.IpAddress)]
        public string WiFiIpAddress { get; set; }

        /// <summary>
        /// The three WIA acquisition fields have literal labels and no DefaultValue attribute.
        /// </summary>
        [DomainField("Nome del gruppo", DomainFieldType.String)]
        public string WiaAcquisitionGroupName { get; set; }

        [DomainField("Nome dispositivo WIA per importazione automatica", DomainFieldType.String)]
        public string WiaAcquisitionDeviceName { get; set; }

        [DomainField("Elimina dal dispositivo i file dopo l'importazione", DomainFieldType.Boolean)]
        public bool WiaAcquisitionDeleteFileAfterAcquisition { get; set; }
        
        /// <summary>
        /// The Printer field type lets the editor offer a printer choice instead of free text.
        /// </summary>
        [DefaultValue("")]
        [DomainField("S_Config_Settings_UnlockOrderReceiptPrinter", DomainFieldType.Printer)]
        public string UnlockOrderReceiptPrinter { get; set; }
        
        [DefaultValue("")]
        [DomainField("S_Config_Settings_UnlockOrderReceiptFooter", DomainFieldType.String)]
        public string UnlockOrderReceiptFooter { get; set; }

        [DefaultValue(true)]
        [DomainField("S_Config_Settings_VerifyBurnOperations", DomainFieldType.Boolean)]
        public bool VerifyBurnOperations { get; set; }

        [DefaultValue(false)]
        [DomainField("S_Config_Settings_VerifyIssuesOnConnectedPrinters", DomainFieldType.Boolean)]
        public bool VerifyIssuesOnConnectedPrinters { get; set; }

        [DefaultValue(false)]
        [DomainField("S_Config_Settings_UseEmbeddedColorProfile", DomainFieldType.Boolean, ImplementationDate = "2020-03")]
        public bool UseEmbeddedColorProfile { get; set; }

        /// <summary>
        /// The getter and setter use a ticketChannel backing field, and the property is marked
        /// IgnoreAttribute.
        /// </summary>
        [IgnoreAttribute]
        [DomainField("S_Config_Settings_TicketChannel", DomainFieldType.OutputProfileChannel)]
        public OutputProfileChannel TicketChannel
        {
            get
            {
                return ticketChannel;
            }
            set
            {
                ticketChannel = value;
                // The notification passes the property name as a string literal. Renaming the
                // property without updating this literal would make the notification name a
                // property that no longer exists.
                OnPropertyChanged("TicketChannel");
            }
        }

        /// <summary>
        /// SumUpVatRate reads and writes this same value, so the two fields always hold the same
        /// rate.
        /// </summary>
        [DomainField("S_Config_Settings_VatRate", DomainFieldType.Percentage)]
        [IgnoreAttribute]
        public decimal VatRate { get; set; }

        /// <summary>
        /// Uses FeatureName "WhatsApp", the same as the two WhatsApp fields, so all three are
        /// grouped under that one feature name.
        /// </summary>
        [DefaultValue(false)]
        [DomainField("Telegram", DomainFieldType.Boolean, FeatureName = "WhatsApp")]
        public bool TelegramEnabled { get; set; }
        
        [DefaultValue(false)]
        [DomainField("WhatsApp", DomainFieldType.Boolean, FeatureName = "WhatsApp")]
        public bool WhatsAppEnabled { get; set; }
        
        [DefaultValue("")]
        [DomainField("S_Config_Settings_WhatsAppPhoneNumber", DomainFieldType.String, FeatureName = "WhatsApp")]
        public string WhatsAppPhoneNumber { get; set; }

        /// <summary>
        /// The generic S_Texts_Enabled key is also used by SumUpEnabled and UKePassportEnabled, so
        /// only the surrounding group tells these three labels apart.
        /// </summary>
        [DefaultValue(false)]
        [DomainField("S_Texts_Enabled", DomainFieldType.Boolean)]
        public bool StripeEnabled { get; set; }

        /// <summary>
        /// The Stripe order limits reuse the SumUp min and max price resource keys.
        /// </summary>
        [DomainField("S_Config_Settings_SumUpOrderMinPrice", DomainFieldType.Price)]
        public decimal StripeOrderMinPrice { get; set; }

        [DomainField("S_Config_Settings_SumUpOrderMaxPrice", DomainFieldType.Price)]
        public decimal StripeOrderMaxPrice { get; set; }

        [DomainField("S_Config_Settings_StripePayWithCash", DomainFieldType.Boolean)]
        public bool StripePayWithCash { get; set; }

        [DefaultValue("")]
        [DomainField("S_Config_Settings_StripePayWithCashPassword", DomainFieldType.String)]
        public string StripePayWithCashPassword { get; set; }

        /// <summary>
        /// GetCreditCardPaymentTypes offers Stripe only when StripeEnabled is set and this key has
        /// content.
        /// </summary>
        [DefaultValue("")]
        [DomainField("S_Config_Settings_StripePrivateKey", DomainFieldType.Text)]
        [Encrypted]
        public string StripePrivateKey { get; set; }

        [DefaultValue("")]
        [DomainField("S_Config_Settings_StripePublicKey", DomainFieldType.Text)]
        [Encrypted]
        public string StripePublicKey { get; set; }

        [DefaultValue(true)]
        [DomainField("S_Config_Settings_StripeQREnabled", DomainFieldType.Boolean)]
        public bool StripeQREnabled { get; set; }

        [DefaultValue(false)]
        [DomainField("S_Config_Settings_StripeTerminalEnabled", DomainFieldType.Boolean)]
        public bool StripeTerminalEnabled { get; set; }

        /// <summary>
        /// Combines Encrypted with a dedicated StripeTerminalReader field type.
        /// </summary>
        [Encrypted]
        [DefaultValue("")]
        [DomainField("S_Config_Settings_StripeTerminalReaderId", DomainFieldType.StripeTerminalReader)]
        public string StripeTerminalReaderId { get; set; }

        /// <summary>
        /// Reuses the SumUp payment error message key for the Stripe terminal.
        /// </summary>
        [DomainField("S_Config_Settings_SumUpPaymentErrorMessage", DomainFieldType.Text)]
        public string StripeTerminalPaymentErrorMessage { get; set; }

        [DefaultValue(false)]
        [DomainField("S_Texts_Enabled", DomainFieldType.Boolean)]
        public bool SumUpEnabled { get; set; }

        /// <summary>
        /// All SumUp credential fields are marked IgnoreAttribute.
        /// </summary>
        [IgnoreAttribute]
        [DomainField("Client Id", DomainFieldType.String)]
        public string SumUpClientId { get; set; }

        [IgnoreAttribute]
        [DomainField("Client Secret", DomainFieldType.String)]
        public string SumUpClientSecret { get; set; }

        [IgnoreAttribute]
        [DomainField("S_Texts_Password", DomainFieldType.Password)]
        public string SumUpPassword { get; set; }
        
        [DomainField("S_Config_Settings_SumUpOrderMinPrice", DomainFieldType.Price)]
        public decimal SumUpOrderMinPrice { get; set; }
        
        [DomainField("S_Config_Settings_SumUpOrderMaxPrice", DomainFieldType.Price)]
        public decimal SumUpOrderMaxPrice { get; set; }

        [IgnoreAttribute]
        [DomainField("S_Texts_UserName", DomainFieldType.String)]
        public string SumUpUsername { get; set; }

        /// <summary>
        /// Has no storage of its own. Getting returns VatRate and setting overwrites VatRate, so
        /// editing either field changes both.
        /// </summary>
        [IgnoreAttribute]
        [DomainField("S_Config_Settings_VatRate", DomainFieldType.Percentage)]
        public decimal SumUpVatRate { get { return VatRate; } set { VatRate = value; } }

        [DomainField("S_Config_Settings_SumUpPaymentErrorMessage", DomainFieldType.Text)]
        public string SumUpPaymentErrorMessage { get; set; }

        /// <summary>
        /// All four UKePassport fields are marked IgnoreAttribute.
        /// </summary>
        [DomainField("S_Texts_Enabled", DomainFieldType.Boolean)]
        [IgnoreAttribute]
        public bool UKePassportEnabled { get; set; }

        [IgnoreAttribute]
        [DomainField("S_Texts_Price", DomainFieldType.Price)]
        public decimal UKePassportPrice { get; set; }

        [IgnoreAttribute]
        [DomainField("S_Texts_LicenseCode", DomainFieldType.String)]
        public string UKePassportLicenseCode { get; set; }

        [IgnoreAttribute]
        [DomainField("S_Config_Settings_UKePassportTemplate", DomainFieldType.UKePassportTemplate)]
        public string UKePassportTemplate { get; set; }

        [DefaultValue(false)]
        [DomainField("S_Config_Settings_UpsellEnabled", DomainFieldType.Boolean)]
        public bool UpsellEnabled { get; set; }

        /// <summary>
        /// Returns true if any one of four conditions holds: card confirmation mode, local payment
        /// support, SLServer mode with local card unlocking, or SLServer card support. For example,
        /// SLServer mode with a non-local unlock setting is still visible if
        /// SLServerSupportsCreditCard is set. The checks are independent, so their order does not
        /// change the result.
        /// </summary>
        public bool SumUpParametersVisible 
        { 
            get
            {
                if (OrderConfirmationMode == OrderConfirmationMode.ByCreditCard)
                {
                    return true;
                }
                if (SupportsLocalPayment)
                {
                    return true;
                }
                if (OrderConfirmationMode == OrderConfirmationMode.SLServer && SLServerUnlockModeSupportsCreditCard == SLServerUnlockModeSupportsCreditCardMode.Local)
                {
                    return true;
                }
                if (SLServerSupportsCreditCard)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Plain integer with no DefaultValue or DomainField attribute.
        /// </summary>
        public int Version { get; set; }

        /// <summary>
        /// Returns true for exactly five confirmation modes (Password, Delayed, Keypress,
        /// ByOperator, ByBarcode). Any other mode, including ByCreditCard and SLServer, returns
        /// false.
        /// </summary>
        private bool SupportsLocalPaymentVisible
        {
            get
            {
                switch (OrderConfirmationMode)
                {
                    case WindowsApp.OrderConfirmationMode.Password:
                    case WindowsApp.OrderConfirmationMode.Delayed:
                    case WindowsApp.OrderConfirmationMode.Keypress:
                    case WindowsApp.OrderConfirmationMode.ByOperator:
                    case WindowsApp.OrderConfirmationMode.ByBarcode:
                        {
                            return true;
                        }
                    default:
                        {
                            return false;
                        }
                }
            }
        }

        public void EnsureSolnovexMachineData()
        {
            // Keeps the stored value through StringUtils.OrDefault and falls back to the machine's
            // MAC address, which is itself passed through OrDefault with an empty string.
            SolnovexMacAddress = StringUtils.OrDefault(SolnovexMacAddress, StringUtils.OrDefault(DiLandApp.Core.GetMacAddress(), ""));
            // The software license falls back to the computer code from a newly created license
            // manager. That manager is created on every call, whatever the current value.
            SolnovexSoftwareLicense = StringUtils.OrDefault(SolnovexSoftwareLicense, DiLandApp.Core.CreateLicenseManager().GetComputerCode());
        }

        /// <summary>
        /// Clamps the event-mode quantities into usable ranges. Photo quantity and minimum per
        /// product become at least 1, and maximum per product becomes at least 0. For example, a
        /// minimum of 0 becomes 1 and a maximum of -3 becomes 0.
        /// </summary>
        public void FixParameters()
        {
            EventModePhotoQuantity = Math.Max(1, EventModePhotoQuantity);
            EventModeMinQuantityPerProduct = Math.Max(1, EventModeMinQuantityPerProduct);
            EventModeMaxQuantityPerProduct = Math.Max(0, EventModeMaxQuantityPerProduct);
        }

        /// <summary>
        /// Only the unit values -1 and 1 are scaled. Any other value, such as 0 or 2.5, is returned
        /// unchanged.
        /// </summary>
        public double GetCorrectionStep(ImageEffect effect, double value)
        {
            if (value == -1 || value == 1)
            {
                // Finds the step by reflection on the name effect + "CorrectionStep". An effect
                // named X reads a public property XCorrectionStep, and renaming such a property
                // makes this lookup return null without any compile error.
                var property = this.GetType().GetProperty(effect + "CorrectionStep");
                if (property != null)
                {
                    // The cast requires the property to be an int. A property of another type
                    // makes the unboxing cast throw.
                    int step = (int)property.GetValue(this, null);
                    if (step > 0)
                    {
                        // With a configured step of 5, an input of -1 gives -5.
                        return value * step;
                    }
                    // If the per-effect step is zero or negative, DefaultCorrectionStep is used
                    // instead, raised to at least 1. With DefaultCorrectionStep 0, an input of 1
                    // gives 1.
                    return value * Math.Max(1, DefaultCorrectionStep);
                }
            }
            return value;
        }

        /// <summary>
        /// A lazy iterator that yields at most one type, with Stripe taking priority over SumUp. If
        /// Stripe is enabled but has no private key, the SumUp flag is checked instead. If neither
        /// qualifies, the sequence is empty. Settings are read when the sequence is enumerated, not
        /// when the method is called.
        /// </summary>
        public IEnumerable<CreditCardPaymentType> GetCreditCardPaymentTypes()
        {
            if (StripeEnabled && StringUtils.HasContent(StripePrivateKey))
            {
                yield return CreditCardPaymentType.Stripe;
            }
            else if (SumUpEnabled)
            {
                yield return CreditCardPaymentType.SumUp;
            }
        }

        /// <summary>
        /// Maps Low to 0.4, Medium to 0.8 and High to 1. Any other enum value falls through to 0.
        /// </summary>
        public double GetLowQualityFactorInDecimal()
        {
            switch (LowQualityFactor)
            {
                case LowQualityFactor.Low:
                    return 0.4;
                case LowQualityFactor.Medium:
                    return 0.8;
                case LowQualityFactor.High:
                    return 1;
            }
            return 0;
        }

        /// <summary>
        /// Returns null when IsSolnovexConfigured is false or when the stored SolnovexStoreId text
        /// is not an integer, for example "12a".
        /// </summary>
        public SolnovexStoreId GetSolnovexStoreId()
        {
            if (!IsSolnovexConfigured)
            {
                return null;
            }
            int id;
            // Here SolnovexStoreId names the string property, while in the new expression below it
            // names the type. C# resolves each by context.
            if (int.TryParse(SolnovexStoreId, out id))
            {
                return new SolnovexStoreId(id, SolnovexStoreDownloaderKey, SolnovexToken, SolnovexMacAddress, SolnovexSoftwareLicense);
            }
            return null;
        }

        /// <param name="dayOfWeek">The day of the week to use when retrieving the shutdown time.</param>
        public string GetShutdownTimeAsString(DayOfWeek dayOfWeek)
        {
            // Returns the day's stored string as is, with no fallback to ShutdownTime applied
            // here. ShutdownTime is returned only for a value outside the seven defined days.
            switch (dayOfWeek)
            {
                case DayOfWeek.Sunday:
                    return ShutdownTimeOnSunday;
                case DayOfWeek.Monday:
                    return ShutdownTimeOnMonday;
                case DayOfWeek.Tuesday:
                    return ShutdownTimeOnTuesday;
                case DayOfWeek.Wednesday:
                    return ShutdownTimeOnWednesday;
                case DayOfWeek.Thursday:
                    return ShutdownTimeOnThursday;
                case DayOfWeek.Friday:
                    return ShutdownTimeOnFriday;
                case DayOfWeek.Saturday:
                    return ShutdownTimeOnSaturday;
                default:
                    return ShutdownTime;
            }
        }

        public bool HasProgramTag(string tag)
        {
            // Only ProgramTags is lowercased, and the parts are neither trimmed nor compared
            // case-insensitively. With ProgramTags "a, b", the parts are "a" and " b", so a tag of
            // "b" or "A" does not match. ProgramTags must not be null, because ToLower is called
            // on it directly.
            return ProgramTags.ToLower().Split(',').Contains(tag);
        }

        /// <summary>
        /// The two biometric validation flags both default to true.
        /// </summary>
        [DefaultValue(true)]
        [DomainField("S_Bio_Glasses", DomainFieldType.Boolean)]
        public bool ValidateBiometricPropertyGlassesConfidence { get; set; }

        [DefaultValue(true)]
        [DomainField("S_Bio_DarkGlasses", DomainFieldType.Boolean)]
        public bool ValidateBiometricPropertyDarkGlassesConfidence { get; set; }
    }
}
