/*
 * Builds the correction controls in code. Each adjustable setting becomes a headed row appended to
 * CommandsPanel: a decrement or cancel button, a bound value label, and an increment or apply
 * button. Every button sends its action name as the parameter of ApplicationCommands.New, so one
 * command binding up the element tree decides what the string means. Labels bind by property name
 * to the inherited DataContext, and converter resources shape their content and style. Preset
 * buttons get a context menu whose items run a named parameterized command with that preset.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
    public partial class EditPhotosCorrectionsControl : UserControl
    {
        private void AddCommand(String correction, String header, String negativeCommand, String positiveCommand, String correctionValuePropertyName, bool isCheckButton)
        {
            // Both side buttons get transparent backgrounds; only the eight-argument form can tint
            // them.
            AddCommand(correction, header, negativeCommand, positiveCommand, correctionValuePropertyName, isCheckButton, Brushes.Transparent, Brushes.Transparent);
        }

        private void AddCommand(String correction, String header, bool isCheckButton)
        {
            // Derives all three names from correction: "Sharpen" gives DecrementSharpen,
            // IncrementSharpen and CorrectionValueSharpen. Use a longer form when the names don't
            // follow this pattern.
            AddCommand(correction, header, "Decrement"+correction, "Increment"+correction, "CorrectionValue"+correction, isCheckButton, Brushes.Transparent, Brushes.Transparent);
        }

        private void AddCommand(String correction, String header, 
            String negativeCommand, String positiveCommand, 
            String correctionValuePropertyName, 
            Boolean isCheckButton, 
            Brush negativeBackground,
            Brush positiveBackgorund) 
        {
            var panel = new WrapPanel()
             {
                 HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                 VerticalAlignment = System.Windows.VerticalAlignment.Center
             };

            if (isCheckButton)
            {
                panel.Children.Add(CreateCorrectionButton(true, negativeCommand, "Cancel.png", false, negativeBackground));
            }
            else
            {
                panel.Children.Add(CreateCorrectionButton(false, negativeCommand, "Minus.png", false, negativeBackground));
            }

            var label = new Label();
            if (isCheckButton)
	        {
                // For check rows the bound value passes through the
                // CorrectionValueContentConverter resource before display; FindResource throws if
                // that key can't be found.
                label.SetBinding(Label.ContentProperty, new System.Windows.Data.Binding(correctionValuePropertyName) 
                    { Converter = (System.Windows.Data.IValueConverter) this.FindResource("CorrectionValueContentConverter"), });
	        }
	        else
	        {
                label.SetBinding(Label.ContentProperty, new System.Windows.Data.Binding(correctionValuePropertyName));
	        }
            
            // The style follows the same bound value through a second converter, so the label's
            // look can change with the value.
            label.SetBinding(Label.StyleProperty, 
                new System.Windows.Data.Binding(correctionValuePropertyName) 
                { Converter = (System.Windows.Data.IValueConverter)this.FindResource("CorrectionValueStyleConverter"), });
            panel.Children.Add(label);

            if (isCheckButton)
            {
                // Only the right button gets LeftMargin, which keeps it off the label; the left
                // button sits flush.
                panel.Children.Add(CreateCorrectionButton(true, positiveCommand, "Check.png", true, positiveBackgorund));
            }
            else
            {
                panel.Children.Add(CreateCorrectionButton(false, positiveCommand, "Plus.png", true, positiveBackgorund));
            }

	        // header is a localization key resolved through LocManager, not display text.
	        var group = new HeaderedContentControl()
	        {
		        Header = ValnoRa.Base.Lang.LocManager.GetString(header),
		        Margin = (Thickness)this.FindResource("HalfMargin"),
		        Content = panel,
	        };
            CommandsPanel.Children.Add(group);
        }

        private void AddCommandGroupImage(String imageName)
        {
			// Adds a right-aligned image, 28 units high, on a white border with 2 units of
			// padding, appended like any other row.
			CommandsPanel.Children.Add(new Border()
			{
				Background = Brushes.White,
				Padding = new Thickness(2.0),
				Margin = (Thickness) this.FindResource("BottomMargin"),
				Child = new Image()
				{
					Source = GetImageHelper.GetImage("Misc", imageName),
					Height = 28,
					HorizontalAlignment = HorizontalAlignment.Right,
				}
			});
        }

        private void AddMenuItem(ContextMenu menu, String header, CorrectionPreset preset, String parameterizedCommand)
        {
            var item = new MenuItem()
            {
                Header = header,
                Tag = preset,
            };
            // The lambda captures preset, so each item sends its own preset whatever its Tag later
            // holds.
            item.Click += (sender, e) =>
            {
                ViewUtils.ExecuteParameterizedCommand(this, parameterizedCommand, preset);
            };
            menu.Items.Add(item);
        }

        private void AddSeparator()
        {
            CommandsPanel.Children.Add(new Separator());
        }

        private ButtonBase CreateCorrectionButton(Boolean isCheck, String command, String imageName, Boolean leftMargin, Brush background)
        {
            ButtonBase button;
            // Check rows use a plain Button, so one click sends one command. Stepped rows use a
            // RepeatButton, which keeps firing while held, so holding minus or plus steps the
            // value repeatedly.
            if (isCheck)
            {
                button = new Button();
            }
            else
            {
                button = new RepeatButton();
            }
            button.Background = background;
            // All correction buttons share ApplicationCommands.New; the string parameter tells the
            // handler which correction to run.
            button.Command = ApplicationCommands.New;
            button.CommandParameter = command;
            button.Content = new Image()
            {
                Source = GetImageHelper.GetImage("MetroWithoutCircle", imageName),
            };
	        if (leftMargin)
	        {
		        button.Margin = (Thickness)this.FindResource("LeftMargin");
	        }
            return button;
        }

        private Button CreateSingleCharButton(String content, String command, Boolean leftMargin)
        {
            var button = new Button();
            // With no command the button has no Command, and callers wire Click themselves, as
            // LoadCommands does.
            if (ValnoRa.Base.StringUtils.HasContent(command))
            {
                button.Command = ApplicationCommands.New;
                button.CommandParameter = command;
            }
            var grid = new Grid();
            // The image is Hidden rather than Collapsed, so it still takes layout space. This
            // gives the button the same size as the icon buttons, and the Viewbox scales the
            // letter to fit.
            grid.Children.Add(new Image() { Source = GetImageHelper.GetImage("MetroWithoutCircle", "Minus.png"), Visibility = Visibility.Hidden });
            grid.Children.Add(new Viewbox() { Child = new TextBlock() { Text = content } });
            button.Content = grid;
	        if (leftMargin)
	        {
		        button.Margin = (Thickness)this.FindResource("LeftMargin");
	        }
            return button;
        }

        private ContextMenu GetPresetContextMenu(CorrectionPreset preset)
        {
            var menu = new ContextMenu();
            // These headers are literal strings, not localization keys; both items act on the same
            // preset.
            AddMenuItem(menu, "Aggiorna", preset, "UpdateCorrectionPreset");
            AddMenuItem(menu, "Elimina", preset, "DeleteCorrectionPreset");
            return menu;
        }
    }
}
