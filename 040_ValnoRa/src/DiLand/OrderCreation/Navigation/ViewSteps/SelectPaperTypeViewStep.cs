/*
 * Offers the paper types of the current product as buttons and writes the chosen one into the view
 * state before moving on. Some setups shrink the list to a single option: AlviVik takes the first
 * paper type, and event kiosk mode with a fixed paper type takes that type. Otherwise each type
 * gets content that depends on the Lanrenex setting and the Wind skin. Every option argument is a
 * PaperType, which SelectOption relies on when it casts.
 */
using System.Linq;
using System.Windows;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectPaperTypeViewStep : SelectOptionViewStep
    {
        public SelectPaperTypeViewStep()
        {
            this.Title = "S_Views_SelectPaperType_Title";
        }

        protected override void AddOptions(System.Action<Option> add)
        {
            if (ViewNavigator.ViewState.Product == null)
            {
                // Without a product there is nothing to list, so a fatal-error task is started and
                // no options are added.
                ViewNavigator.StartTask(new FatalErrorOrderViewTask(), false, true);
                return;
            }

            var paperTypes = ViewNavigator.ViewState.Product.GetPaperTypes();

            // AlviVik offers only the first paper type.
            if (DiLandApp.Core.SystemSettings.IsAlviVik && paperTypes.Count > 0)
            {
                add(new Option(new ButtonContentContext(), paperTypes.First()));
                return;
            }

            // Manual means the user picks the type, so only a fixed event paper type is converted
            // and offered as the single option.
            if (DiLandApp.Core.Settings.KioskMode == KioskMode.Event && DiLandApp.Core.Settings.EventModeProductPaperType != ProductPaperType.Manual)
            {
                add(new Option(new ButtonContentContext(), DomainHelper.ConvertProductPaperTypeToPaperType(DiLandApp.Core.Settings.EventModeProductPaperType)));
                return;
            }

            // Icons are shown only for the Wind skin with exactly two types. Glossy and Matte get
            // icons, while Glossy, Matte and Luster together get none.
            var showIconInGloss = string.Equals(DiLandApp.Core.SystemSettings.Skin, "Wind", System.StringComparison.OrdinalIgnoreCase)
                                            && paperTypes.Count == 2;

            foreach (var paperType in paperTypes)
            {
                switch (paperType)
                {
                    // An Undefined type gets a button with default, empty content.
                    case PaperType.Undefined:
                        add(new Option(new ButtonContentContext(), paperType));
                        break;
                    case PaperType.Glossy:
                        // IsLanrenex uses named button styles instead of built content.
                        if (DiLandApp.Core.SystemSettings.IsLanrenex)
                        {
                            add(new Option("GlossyPaperTypeButtonStyle", paperType));
                        }
                        else if (showIconInGloss)
                        {
                            add(new Option(new ButtonContentContext { Title = "S_Texts_Glossy", Icon = GetImageHelper.GetImage("Icons/GlossyPaperType.png", false) }, paperType));
                        }
                        else
                        {
                            add(new Option(new ButtonContentContext { Title = "S_Texts_Glossy" }, paperType));
                        }
                        break;
                    case PaperType.Matte:
                        if (DiLandApp.Core.SystemSettings.IsLanrenex)
                        {
                            add(new Option("MattePaperTypeButtonStyle", paperType));
                        }
                        else if (showIconInGloss)
                        {
                            add(new Option(new ButtonContentContext { Title = "S_Texts_Matte", Icon = GetImageHelper.GetImage("Icons/MattePaperType.png", false) }, paperType));
                        }
                        else
                        {
                            add(new Option(new ButtonContentContext { Title = "S_Texts_Matte" }, paperType));
                        }
                        break;
                    // Luster never shows an icon, even when showIconInGloss is true.
                    case PaperType.Luster:
                        if (DiLandApp.Core.SystemSettings.IsLanrenex)
                        {
                            add(new Option("LusterPaperTypeButtonStyle", paperType));
                        }
                        else
                        {
                            add(new Option(new ButtonContentContext { Title = "S_Texts_Luster" }, paperType));
                        }
                        break;
                    default:
                        // Any other type uses its enum name as the key suffix, so a value named X
                        // gets the title "S_Texts_X".
                        add(new Option(new ButtonContentContext { Title = "S_Texts_" + paperType }, paperType));
                        break;
                }
            }
        }

        protected override void SelectOption(object argument)
        {
            // The cast holds because every option added above carries a PaperType argument.
            ViewNavigator.ViewState.PaperType = (PaperType)argument;
            ViewNavigator.ActivateNextView();
        }
    }
}
