/*
 * Shows the disc reader models as buttons in a setup sequence and stores the operator's choice in
 * the core settings. AddOptions builds each Option with a button context labelled by the enum's
 * string value, an icon and the enum value itself as the argument. When the operator picks a
 * button, SelectOption receives that argument, writes it to the settings and then moves to the
 * next view.
 */
using System;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectDiscReaderModelViewStep : SelectOptionViewStep
    {
        public SelectDiscReaderModelViewStep()
        {
            Title = "S_Views_SelectDiscReaderModel_Title";
        }

        /// <summary>
        /// Offers the four reader models, unless the system settings preset one under
        /// FirstExecution/DiscReaderModel.
        /// </summary>
        protected override void AddOptions(Action<Option> add)
        {
            // The setting is read from the FirstExecution section with String.Empty passed as the
            // fallback, and the empty case takes the free-choice branch below.
            string model = DiLandApp.Core.SystemSettings.GetProps().GetProperty<string>("FirstExecution", "DiscReaderModel", String.Empty);

            // No preset value means the operator chooses freely among all models.
            if (string.IsNullOrEmpty(model))
            {
                // The enum value passed as the second argument is what SelectOption later casts
                // back to a DiscReaderModel.
                add(new Option(new ButtonContentContext(EnumUtils.GetStringValue(DiscReaderModel.Classic)) { Icon = GetImageHelper.GetImage("Backgrounds", "Disc.png") }, DiscReaderModel.Classic));
                add(new Option(new ButtonContentContext(EnumUtils.GetStringValue(DiscReaderModel.VerticalSlotIn)) { Icon = GetImageHelper.GetImage("Backgrounds", "SlotInVerticalDisc.png") }, DiscReaderModel.VerticalSlotIn));
                add(new Option(new ButtonContentContext(EnumUtils.GetStringValue(DiscReaderModel.HorizontalSlotIn)) { Icon = GetImageHelper.GetImage("Backgrounds", "SlotInHorizontalDisc.png") }, DiscReaderModel.HorizontalSlotIn));
                // FlyingCD uses the same Disc.png icon as Classic, so only the label tells these
                // two buttons apart.
                add(new Option(new ButtonContentContext(EnumUtils.GetStringValue(DiscReaderModel.FlyingCD)) { Icon = GetImageHelper.GetImage("Backgrounds", "Disc.png") }, DiscReaderModel.FlyingCD));
            }
            else
            {
                // A preset value narrows the list to that single model, matched without regard to
                // case. An unrecognised value adds no option at all.
                if (model.Equals("Classic", StringComparison.OrdinalIgnoreCase))
                {
                    // The preset string is compared with the enum member name, so a setting of
                    // "classic" offers the Classic option. The option built here matches the one
                    // in the free-choice list.
                    add(new Option(new ButtonContentContext(EnumUtils.GetStringValue(DiscReaderModel.Classic)) { Icon = GetImageHelper.GetImage("Backgrounds", "Disc.png") }, DiscReaderModel.Classic));
                }
                else if (model.Equals("VerticalSlotIn", StringComparison.OrdinalIgnoreCase))
                {
                    add(new Option(new ButtonContentContext(EnumUtils.GetStringValue(DiscReaderModel.VerticalSlotIn)) { Icon = GetImageHelper.GetImage("Backgrounds", "SlotInVerticalDisc.png") }, DiscReaderModel.VerticalSlotIn));
                }
                else if (model.Equals("HorizontalSlotIn", StringComparison.OrdinalIgnoreCase))
                {
                    add(new Option(new ButtonContentContext(EnumUtils.GetStringValue(DiscReaderModel.HorizontalSlotIn)) { Icon = GetImageHelper.GetImage("Backgrounds", "SlotInHorizontalDisc.png") }, DiscReaderModel.HorizontalSlotIn));
                }
                else if (model.Equals("FlyingCD", StringComparison.OrdinalIgnoreCase))
                {
                    add(new Option(new ButtonContentContext(EnumUtils.GetStringValue(DiscReaderModel.FlyingCD)) { Icon = GetImageHelper.GetImage("Backgrounds", "Disc.png") }, DiscReaderModel.FlyingCD));
                }
            }
        }

        protected override void SelectOption(object argument)
        {
            // The argument is always the DiscReaderModel value stored in the chosen Option.
            DiLandApp.Core.Settings.DiscReaderModel = (DiscReaderModel)argument;

            // The model is written to the settings before the navigator advances, so the next view
            // already has it.
            ViewNavigator.ActivateNextView();
        }
    }
}
