/*
 * Fills CommandsPanel with the correction controls in display order, because each helper appends.
 * Two optional blocks come first, gated by settings: a three-button skin level picker when
 * IsIxvonoQuickLab is set, and, with LanrenexMaticEnhance support, a level picker, two stepped
 * intensities, a skin reduction picker and a red eye row. RGB, tone and sharpen steppers follow,
 * then check rows for the auto corrections and, with IsIxvonoQuickLab, a colour profile row.
 * Nothing is cleared first, so each call adds a full set of controls.
 */
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp.Components;
using ValnoRa.DiLand.WindowsApp;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class EditPhotosCorrectionsControl : UserControl
    {
        private void LoadCommands()
        {
            // Each entry becomes one button; the letter is its caption and its index sets the
            // level it sends.
            var chars = new string[]{"L", "M", "H"};

            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                var panel = new WrapPanel() { HorizontalAlignment = HorizontalAlignment.Right };
                for (var i = 0; i < chars.Length; ++i)
                {
                    var current = chars[i];
                    // The null command means these buttons act through their Click handlers rather
                    // than ApplicationCommands.New; i > 0 spaces every button except the first.
                    var button = CreateSingleCharButton(current, null, i > 0);
                    panel.Children.Add(button);
                    // Levels here start at 2: L, M and H send 2, 3 and 4 and bind to
                    // FaceCorrectionOnOffLevel2Background through
                    // FaceCorrectionOnOffLevel4Background.
                    var level = i+2;
                    // The background comes from a per-level property on the DataContext, not from
                    // the button's own state.
                    button.SetBinding(Button.BackgroundProperty, new System.Windows.Data.Binding("FaceCorrectionOnOffLevel" + level + "Background"));
                    // level is declared inside the loop, so each lambda captures its own value. A
                    // for loop shares one i across iterations, so capturing i would give every
                    // button 3.
                    button.Click += (sender, e) =>
                    {
                        ViewUtils.ExecuteParameterizedCommand(this, "ToggleFaceCorrectionOnOff", level);
                    };
                }
                var container = new HeaderedContentControl()
                {
                    Header = ValnoRa.Base.Lang.LocManager.GetString("S_FaceCorrection_Skin"),
                    Margin = (Thickness)this.FindResource("HalfMargin"),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Content = panel,
                };
                CommandsPanel.Children.Add(container);
                AddSeparator();
            }


            if (DiLandApp.Core.SupportsLanrenexMaticEnhance)
            {
                var panel = new WrapPanel() { HorizontalAlignment = HorizontalAlignment.Right };
                for (var i = 0; i < chars.Length; ++i)
                {
                    var current = chars[i];
                    var button = CreateSingleCharButton(current, null, i > 0);
                    panel.Children.Add(button);
                    // Unlike the block above, levels start at 0: L, M and H send 0, 1 and 2,
                    // matching LanrenexMaticJadeLevel0Background through
                    // LanrenexMaticJadeLevel2Background.
                    var level = i;
                    button.SetBinding(Button.BackgroundProperty, new System.Windows.Data.Binding("LanrenexMaticJadeLevel" + level + "Background"));
                    button.Click += (sender, e) =>
                    {
                        ViewUtils.ExecuteParameterizedCommand(this, "ToggleLanrenexMaticJadeLevel", level);
                    };
                }
                var container = new HeaderedContentControl()
                {
                    Header = ValnoRa.Base.Lang.LocManager.GetString("S_Controls_EditPhotoEffects_LanrenexMaticEnhance"),
                    Margin = (Thickness)this.FindResource("HalfMargin"),
                    HorizontalAlignment = HorizontalAlignment.Right,
                    Content = panel,
                };
                CommandsPanel.Children.Add(container);
                // These are stepped rows: RepeatButtons send the Decrement or Increment name, and
                // the label binds to the CorrectionValue property.
                AddCommand("LanrenexMaticJadeTransferEnhancementIntensity", "S_LanrenexMaticJade_Intensity", "DecrementLanrenexMaticJadeTransferEnhancementIntensity", "IncrementLanrenexMaticJadeTransferEnhancementIntensity", "CorrectionValueLanrenexMaticJadeTransferEnhancementIntensity", false);
                AddCommand("LanrenexMaticJadeContrastEnhancementIntensity", "S_LanrenexMaticJade_Contrast", "DecrementLanrenexMaticJadeContrastEnhancementIntensity", "IncrementLanrenexMaticJadeContrastEnhancementIntensity", "CorrectionValueLanrenexMaticJadeContrastEnhancementIntensity", false);
                {
                    var p2 = new WrapPanel() { HorizontalAlignment = HorizontalAlignment.Right };
                    {
                        for (var i = 0; i < chars.Length; ++i)
                        {
                            var current = chars[i];
                            var button = CreateSingleCharButton(current, null, i > 0);
                            p2.Children.Add(button);
                            // Uses the same 0-based levels and per-iteration capture as the picker
                            // above.
                            var level = i;
                            button.SetBinding(Button.BackgroundProperty, new System.Windows.Data.Binding("LanrenexMaticJadeEnableSkinReductionLevel" + level + "Background"));
                            button.Click += (sender, e) =>
                            {
                                ViewUtils.ExecuteParameterizedCommand(this, "ToggleLanrenexMaticJadeEnableSkinReductionLevel", level);
                            };
                        }
                        var c2 = new HeaderedContentControl()
                        {
                            Header = ValnoRa.Base.Lang.LocManager.GetString("S_LanrenexMaticJade_Skin"),
                            Margin = (Thickness)this.FindResource("HalfMargin"),
                            HorizontalAlignment = HorizontalAlignment.Right,
                            Content = p2,
                        };
                        CommandsPanel.Children.Add(c2);
                    }
                    AddCommand("LanrenexMaticRedEye", "S_Controls_EditPhotoEffects_LanrenexMaticRedEye", "DecrementLanrenexMaticRedEye", "IncrementLanrenexMaticRedEye", "CorrectionValueLanrenexMaticRedEye", false);
                    // This separator closes the whole optional block, so without
                    // LanrenexMaticEnhance support no separator is added here.
                    AddSeparator();
                }
            }

            // R, G and B use short command and property names, which the two-name overload can't
            // derive. Each decrement button is tinted with the complementary colour (cyan,
            // magenta, yellow) and each increment button with the channel colour.
            AddCommand("Red", "S_Controls_EditPhotoEffects_Red", "DecrementR", "IncrementR", "CorrectionValueR", false, Brushes.Cyan, Brushes.Red);
            AddCommand("Green", "S_Controls_EditPhotoEffects_Green", "DecrementG", "IncrementG", "CorrectionValueG", false, Brushes.Magenta, Brushes.Green);
            AddCommand("Blue", "S_Controls_EditPhotoEffects_Blue", "DecrementB", "IncrementB", "CorrectionValueB", false, Brushes.Yellow, Brushes.Blue);
            AddSeparator();
	        
            // The tone and sharpness steppers keep transparent buttons.
            AddCommand("Brightness", "S_Controls_EditPhotoEffects_Brightness", "DecrementBrightness", "IncrementBrightness", "CorrectionValueBrightness", false);
            AddCommand("Contrast", "S_Controls_EditPhotoEffects_Contrast", "DecrementContrast", "IncrementContrast", "CorrectionValueContrast", false);
            AddCommand("Saturation", "S_Controls_EditPhotoEffects_Saturation", "DecrementSaturation", "IncrementSaturation", "CorrectionValueSaturation", false);
            AddCommand("Sharpen", "S_Controls_EditPhotoEffects_Sharpen", "DecrementSharpen", "IncrementSharpen", "CorrectionValueSharpen", false);
	        AddSeparator();

            // In these check rows the left button sends the Cancel action, and the right one
            // applies the automatic correction once per click.
            AddCommand("AutoLevels", "S_Controls_EditPhotoEffects_AutoLevels", "CancelAutoLevels", "AutoLevels", "CorrectionValueAutoLevels", true);
	        AddCommand("AutoContrast", "S_Controls_EditPhotoEffects_AutoContrast", "CancelAutoContrast", "AutoContrast", "CorrectionValueAutoContrast", true);
	        AddCommand("AutoColor", "S_Controls_EditPhotoEffects_AutoColor", "CancelAutoColor", "AutoColor", "CorrectionValueAutoColor", true);

            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                // This row appears only with IsIxvonoQuickLab; it comes after the auto rows, so it
                // is the last control in the panel.
                AddCommand("SetColorProfileToUse", "S_Controls_EditPhotosCorrectionsControl_SetColorProfile", "CancelColorProfileToUse", "SetColorProfileToUse", "CorrectionValueColorProfileToUse", true);
            }
        }
    }
}
