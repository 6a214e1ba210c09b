/*
 * Lists the card reader models this installation may choose from and saves the chosen one. The
 * setup flags and application id select a fixed list. Each option's label and icon come from a
 * model value, and its argument is the value that gets stored.
 */
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectCardReaderModelViewStep : SelectOptionViewStep
    {
        public SelectCardReaderModelViewStep()
        {
            Title = "S_Views_SelectCardReaderModel_Title";
        }

        /// <summary>
        /// The checks run in order and the first match returns. A setup flagged both AlviVik and
        /// IxvonoQuickLab therefore gets only the AlviVik option.
        /// </summary>
        protected override void AddOptions(System.Action<Option> add)
        {
            // AlviVik, KIS and KISKiosk show the AlviVik label, but store None. The label
            // and the stored value differ on purpose here, so keep them paired this way.
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                add(new Option(new ButtonContentContext(CardReaderModel.ImageDevice.GetStringValue()) { Icon = null }, CardReaderModel.None));
                return;
            }

            // IxvonoQuickLab offers only the two EX-S3 models, and without icons.
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                add(new Option(new ButtonContentContext(CardReaderModel.AtechExS3C.GetStringValue()) { Icon = null }, CardReaderModel.AtechExS3C));
                add(new Option(new ButtonContentContext(CardReaderModel.AtechExS3.GetStringValue()) { Icon = null }, CardReaderModel.AtechExS3));
                return;
            }
            // The application id comparisons use exact, case-sensitive string Equals, so "kis"
            // would fall through to the general list.
            if (DiLandApp.Core.StartupSettings.ApplicationId.Equals("KIS"))
            {
                add(new Option(new ButtonContentContext(CardReaderModel.ImageDevice.GetStringValue()) { Icon = null }, CardReaderModel.None));
                return;
            }

            if (DiLandApp.Core.StartupSettings.ApplicationId.Equals("KISKiosk"))
            {
                add(new Option(new ButtonContentContext(CardReaderModel.ImageDevice.GetStringValue()) { Icon = null }, CardReaderModel.None));
                return;
            }

            // Every other application gets XM-35U first, followed by a set that depends on whether
            // the id is "Lannelix".
            add(new Option(new ButtonContentContext(CardReaderModel.AtechXm35u.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "AtechXM-35U.png") }, CardReaderModel.AtechXm35u));

            // Lannelix ends with four options: XM-35U, ImageDevice, Generic1 and Generic2. Any
            // other id gets six: XM-35U and the five Atech models below.
            if (DiLandApp.Core.StartupSettings.ApplicationId.Equals("Lannelix"))
            {
                add(new Option(new ButtonContentContext(CardReaderModel.ImageDevice.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "ImageDevice.png") }, CardReaderModel.ImageDevice));
                add(new Option(new ButtonContentContext(CardReaderModel.Generic1.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "Generic 1.png") }, CardReaderModel.Generic1));
                add(new Option(new ButtonContentContext(CardReaderModel.Generic2.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "Generic 2.png") }, CardReaderModel.Generic2));
            }
            else
            {
                add(new Option(new ButtonContentContext(CardReaderModel.AtechExS3C.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "AtechEX-S3C.png") }, CardReaderModel.AtechExS3C));
                add(new Option(new ButtonContentContext(CardReaderModel.AtechExS3.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "AtechEX-S3.png") }, CardReaderModel.AtechExS3));
                add(new Option(new ButtonContentContext(CardReaderModel.AtechXm5u.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "AtechXM-5U.png") }, CardReaderModel.AtechXm5u));
                add(new Option(new ButtonContentContext(CardReaderModel.AtechDr7.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "AtechDR-7.png") }, CardReaderModel.AtechDr7));
                add(new Option(new ButtonContentContext(CardReaderModel.AtechEx3u.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "AtechEX-3U.png") }, CardReaderModel.AtechEx3u));
            }
        }

        protected override void SelectOption(object argument)
        {
            // The argument is the model value passed as each option's second parameter. Here it is
            // only assigned to Settings; this method does not save it.
            DiLandApp.Core.Settings.CardReaderModel = (CardReaderModel)argument;
            ViewNavigator.ActivateNextView();
        }
    }
}
