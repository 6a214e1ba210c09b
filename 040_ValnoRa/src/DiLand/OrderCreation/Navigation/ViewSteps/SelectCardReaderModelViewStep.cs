using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Lists the card reader models to pick from, depending on the system settings and the
    /// application id.
    /// </summary>
    internal class SelectCardReaderModelViewStep : SelectOptionViewStep
    {
        public SelectCardReaderModelViewStep()
        {
            Title = "S_Views_SelectCardReaderModel_Title";
        }

        protected override void AddOptions(System.Action<Option> add)
        {
            // AlviVik, KIS and KISKiosk show the AlviVik label, but store modelNoDevice. The label
            // and the stored value differ on purpose here, so keep them paired this way.
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                add(new Option(new ButtonContentContext(CardReaderModel.modelAlviVik.GetStringValue()) { Icon = null }, CardReaderModel.modelNoDevice));
                return;
            }

            // IxvonoQuickLab offers only the two EX-S3 models, and without icons.
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                add(new Option(new ButtonContentContext(CardReaderModel.modelAtechEX_S3C.GetStringValue()) { Icon = null }, CardReaderModel.modelAtechEX_S3C));
                add(new Option(new ButtonContentContext(CardReaderModel.modelAtechEX_S3.GetStringValue()) { Icon = null }, CardReaderModel.modelAtechEX_S3));
                return;
            }
            // ApplicationId.Equals throws if the id is null, and the match is case-sensitive.
            if (DiLandApp.Core.StartupSettings.ApplicationId.Equals("KIS"))
            {
                add(new Option(new ButtonContentContext(CardReaderModel.modelAlviVik.GetStringValue()) { Icon = null }, CardReaderModel.modelNoDevice));
                return;
            }

            if (DiLandApp.Core.StartupSettings.ApplicationId.Equals("KISKiosk"))
            {
                add(new Option(new ButtonContentContext(CardReaderModel.modelAlviVik.GetStringValue()) { Icon = null }, CardReaderModel.modelNoDevice));
                return;
            }

            // Every other application gets XM-35U first, followed by a set that depends on whether
            // the id is "Lannelix".
            add(new Option(new ButtonContentContext(CardReaderModel.modelAtechXM_35U.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "AtechXM-35U.png") }, CardReaderModel.modelAtechXM_35U));

            if (DiLandApp.Core.StartupSettings.ApplicationId.Equals("Lannelix"))
            {
                add(new Option(new ButtonContentContext(CardReaderModel.modelAlviVik.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "ImageDevice.png") }, CardReaderModel.modelAlviVik));
                add(new Option(new ButtonContentContext(CardReaderModel.modelGenericSignature1.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "Generic 1.png") }, CardReaderModel.modelGenericSignature1));
                add(new Option(new ButtonContentContext(CardReaderModel.modelGenericSignature2.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "Generic 2.png") }, CardReaderModel.modelGenericSignature2));
            }
            else
            {
                add(new Option(new ButtonContentContext(CardReaderModel.modelAtechEX_S3C.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "AtechEX-S3C.png") }, CardReaderModel.modelAtechEX_S3C));
                add(new Option(new ButtonContentContext(CardReaderModel.modelAtechEX_S3.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "AtechEX-S3.png") }, CardReaderModel.modelAtechEX_S3));
                add(new Option(new ButtonContentContext(CardReaderModel.modelAtechXM_5U.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "AtechXM-5U.png") }, CardReaderModel.modelAtechXM_5U));
                add(new Option(new ButtonContentContext(CardReaderModel.modelAtechDR_7.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "AtechDR-7.png") }, CardReaderModel.modelAtechDR_7));
                add(new Option(new ButtonContentContext(CardReaderModel.modelAtechEX_3U.GetStringValue()) { Icon = GetImageHelper.GetImage("Backgrounds", "AtechEX-3U.png") }, CardReaderModel.modelAtechEX_3U));
            }
        }

        protected override void SelectOption(object argument)
        {
            // The chosen model is set in the settings object, but nothing is saved in this step.
            DiLandApp.Core.Settings.CardReaderModel = (CardReaderModel)argument;
            ViewNavigator.ActivateNextView();
        }
    }
}
