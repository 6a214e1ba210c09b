/*
 * Shows one button per stored correction preset, applies a preset when its button is clicked, and
 * rebuilds the list when a CorrectionPresetsChanged event arrives.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class EditPhotosCorrectionsControl : UserControl
    {
        private void LoadPresets()
        {
            // The container is cleared first so a reload replaces the buttons instead of adding to
            // them.
            PresetContainer.Children.Clear();

            var uow = new Session(); 
            var list = CorrectionPreset.GetCorrectionPresets(uow);
            foreach (var item in list)
            {
                // Tag holds the preset so the click handler can read it back; the context menu
                // targets the same preset.
                var button = new Button()
                {
                    Content = item.Name.ToString(),
                    ContextMenu = GetPresetContextMenu(item),
                    Tag = item,
                };
                button.Click += WhenApplyPresetButtonClick;
                PresetContainer.Children.Add(button);
            }
        }

        private void OnEvent(string name, object parameter)
        {
            // Any other event name is ignored.
            if (name.Equals("CorrectionPresetsChanged"))
            {
                LoadPresets();
            }
        }

        private void WhenApplyPresetButtonClick(Object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            // A sender that is not a Button sends nothing.
            if (button != null)
            {
                var preset = button.Tag;
                ViewUtils.ExecuteParameterizedCommand(this, "ApplyCorrectionPreset", preset);
            }
        }

    }
}
