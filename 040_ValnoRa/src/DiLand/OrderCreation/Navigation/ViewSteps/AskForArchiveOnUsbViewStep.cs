/*
 * Asks whether and where to archive the order's photos, and stores the choice as the view state's
 * ArchiveType before moving to the next view. Display decides whether the step shows and whether
 * the user may decline, and keeps the second answer in isOptional. AddOptions reads that field, so
 * Display must have run before the options are built. The step is skipped once an archive type has
 * already been chosen.
 */
using System;
using System.Text;
using ValnoRa.DiLand.OrderCreation.Navigation;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base;
using System.Diagnostics.Contracts;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class AskForArchiveOnUsbViewStep: SelectOptionViewStep
    {
        /// <summary>
        /// True allows disc and "no archive" options; false, set when a product demands USB
        /// archiving, leaves only the USB option.
        /// </summary>
        bool isOptional = true;
        
        public AskForArchiveOnUsbViewStep()
        {
            this.Title = "S_Views_AskForArchiveOnUsb_Title";
        }


        protected override void AddOptions(Action<Option> add)
        {
            Settings settings = Settings.GetSettings(null);

            // When archiving is mandatory, the USB option is offered even if USB archiving is
            // disabled in the settings.
            if (!this.isOptional || settings.ArchiveOnUsbEnabled) { 
                add(new Option(new ButtonContentContext("S_Views_AskForArchiveOnUsb_Yes_Title")
                {
                    Content = LocManager.GetString("S_Views_AskForArchiveOnUsb_Yes_DescriptionV2"),
                    Icon = GetImageHelper.GetImage("PhotoSources", "Usb.png", false),
                }, (int)ArchiveTypeNativeEnum.Usb));
            }

            // For example, optional mode with USB off and disc on yields two options: disc and no
            // archive.
            if (isOptional)
            {
                if (settings.ArchiveOnDiscEnabled)
                {
                    add(new Option(new ButtonContentContext("S_Views_AskForArchiveOnDisc_Yes_Title")
                    {
                        Content = LocManager.GetString("S_Views_AskForArchiveOnDisc_Yes_Description"),
                        Icon = GetImageHelper.GetImage("PhotoSources", "Disc.png", false),
                    }, (int)ArchiveTypeNativeEnum.BurnOnDisc));
                }

                add(new Option(new ButtonContentContext("S_Views_AskForArchiveOnUsb_No_Title")
                {
                    Content = LocManager.GetString("S_Views_AskForArchiveOnUsb_No_Description"),
                    Icon = GetImageHelper.GetImage("Icons", "DigitalProducts.png", false),
                },(int)ArchiveTypeNativeEnum.NoArchive));
            }
        }


        

        protected override bool Display()
        {
            try
            {
                // Any positive archive type means a choice was made earlier, so the question is
                // not asked again.
                if (ViewNavigator.ViewState.ArchiveType > 0)
                {
                    return false;
                }

                var settings = Settings.GetSettings(null);

                this.isOptional = true;

                var orderSummary = Helpers.OrderSummaryHelper.GetOrderSummary(this.ViewNavigator.ViewState, false);
                // The first product in the summary with AutoArchiveOnUsb makes archiving mandatory
                // and shows the step, whatever the settings say.
                foreach (var line in orderSummary.Lines)
                {
                    if (line.Product != null)
                    {
                        if (line.Product.AutoArchiveOnUsb)
                        {
                            this.isOptional = false;
                            return true;
                        }
                    }
                }

                // Without such a product, the step shows only when the settings enable USB or disc
                // archiving.
                if (settings.ArchiveOnUsbEnabled || settings.ArchiveOnDiscEnabled)
                {
                    this.isOptional = true;
                    return true;
                }

                
                return false;
            }
            catch (Exception ex)
            {
                // A failure while reading settings or building the order summary is logged and
                // hides the step.
                DiLandApp.Core.Logger.Error(ex);
                return false;
            }
        }

        protected override void SelectOption(object argument)
        {
            // The argument is the integer value of ArchiveTypeNativeEnum attached to the chosen
            // option in AddOptions.
            this.ViewNavigator.ViewState.ArchiveType = Convert.ToInt32(argument);

            this.ViewNavigator.ActivateNextView();
        }
    }
}
