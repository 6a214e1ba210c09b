/*
 * Displays a message inside an order view and builds its buttons when the template is applied. The
 * one-argument constructor makes a plain message with a single Continue button that advances to
 * the next view. The four-argument constructor asks a question with Yes and No buttons whose
 * commands pass this view to the supplied actions. String content is wrapped in a left-aligned,
 * wrapping TextBlock, and any other content is shown as given. OnApplyTemplate chooses between
 * LanrenexButton instances and plain WPF Buttons from the system settings, and the command names
 * on those buttons must match the ones registered in RegisterCommands.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	using ValnoRa.Base;
	using ValnoRa.Base.Commanding;
	using static ValnoRa.Base.Lang;
	using ValnoRa.DiLand.OrderCreation.LanrenexControls;
	using ValnoRa.DiLand.WindowsApp;
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;

	public class ConfirmationView : OrderViewBase
	{
		private readonly object content;
		/// <summary>
		/// Null means no button is enlarged, true enlarges Yes and false enlarges No; only the
		/// Lanrenex layout reads it.
		/// </summary>
		private readonly bool? isYesDefaultButton;
		private readonly Action<DependencyObject> onNoAction;
		private readonly Action<DependencyObject> onYesAction;

		private Panel buttonsPanel;

		private ContentControl container;

		private bool isSimpleMessage;

		static ConfirmationView()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ConfirmationView),
				new FrameworkPropertyMetadata(typeof(ConfirmationView)));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfirmationView"/> class used for showing short messages.
		/// </summary>
		/// <param name="content">Message to display</param>
		public ConfirmationView(object content)
			: base(null)
		{
			// Simple-message mode leaves the actions and the default-button flag null and creates
			// no Yes or No buttons, so the view's only button is Continue.
			this.isSimpleMessage = true;

			if (content is string)
			{
				var message = (string)content;

				this.content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Left };
			}
			else
			{
				this.content = content;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConfirmationView"/> class used for asking confirmation from the user.
		/// </summary>
		/// <param name="content">Message to display</param>
		public ConfirmationView(object content, bool? isYesDefaultButton, Action<DependencyObject> onYesAction, Action<DependencyObject> onNoAction)
			: base(null)
		{
			this.isSimpleMessage = false;

			if (content is string)
			{
				var message = (string)content;

				this.content = new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Left };
			}
			else
			{
				this.content = content;
			}

			this.isYesDefaultButton = isYesDefaultButton;
			this.onYesAction = onYesAction;
			this.onNoAction = onNoAction;
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// Both template parts must exist with these types: a wrong type makes the cast throw,
			// and a missing part yields null, so the next line throws.
			this.buttonsPanel = (Panel)this.GetTemplateChild("PART_ButtonsPanel");
			this.container = (ContentControl)this.GetTemplateChild("PART_Container");

			this.container.Content = this.content;

			// These setups use LanrenexButton with a command name. Other setups use plain Buttons that
			// route ApplicationCommands.New with the command name as the parameter.
			if (DiLandApp.Core.SystemSettings.IsLanrenex)
			{
				if (this.isSimpleMessage)
				{
					this.buttonsPanel.Children.Add(
						new LanrenexButton()
						{
							ButtonCommand = "Continue",
							ButtonHeight = 140d,
							ButtonImage = "OK",
							ButtonTextFontSize = 35d,
							VerticalAlignment = VerticalAlignment.Center,
						}
					);
				}
				else
				{
					// Adding Yes button
					this.buttonsPanel.Children.Add(
						new LanrenexButton()
						{
							ButtonCommand = "Yes",
							ButtonText = LocManager.GetString("S_Texts_Yes"),
							ButtonHeight = 90d,
							ButtonImage = "EmptyBig",
							ButtonTextFontSize = 20d,
							VerticalAlignment = VerticalAlignment.Center,
						}
					);

					// Adding No button
					this.buttonsPanel.Children.Add(
						new LanrenexButton()
						{
							ButtonCommand = "No",
							ButtonText = LocManager.GetString("S_Texts_No"),
							ButtonHeight = 90d,
							ButtonImage = "EmptyBig",
							ButtonTextFontSize = 20d,
							VerticalAlignment = VerticalAlignment.Center,
						}
					);

					// Enlarge by default button
					if (this.isYesDefaultButton != null)
					{
						// Yes was added first and No second, so this index selects the button. For
						// example, isYesDefaultButton false gives index 1, and the No button grows
						// from 90 to 140 high with font size 35.
						int nbr_button = 0;
						if (this.isYesDefaultButton == true)
						{
							nbr_button = 0;
						}
						else
						{
							nbr_button = 1;
						}
						LanrenexButton myButton = (LanrenexButton)this.buttonsPanel.Children[nbr_button];
						myButton.ButtonHeight = 140d;
						myButton.ButtonTextFontSize = 35d;
					}
				}
			}
			else
			{
				if (this.isSimpleMessage)
				{
					this.buttonsPanel.Children.Add(
						new Button
						{
							Command = ApplicationCommands.New,
							CommandParameter = "Continue",
							Content = LocManager.GetString("OK"),
						}
					);
				}
				else
				{
					this.buttonsPanel.Children.Add(
						new Button
						{
							Command = ApplicationCommands.New,
							CommandParameter = "Yes",
							Content = LocManager.GetString("S_Texts_Yes"),
						}
					);

					this.buttonsPanel.Children.Add(
						new Button
						{
							Margin = (Thickness)FindResource("LeftMargin"),
							Command = ApplicationCommands.New,
							CommandParameter = "No",
							Content = LocManager.GetString("S_Texts_No"),
						}
					);
				}
			}
		}

		protected override void RegisterCommands(CommandRegistry r)
		{
			base.RegisterCommands(r);

			// These names match the command names given to the buttons in OnApplyTemplate, so
			// renaming one side without the other leaves a button that no longer reaches these
			// handlers.
			r.Register("Yes", () => this.onYesAction(this));
			r.Register("No", () => this.onNoAction(this));
			r.Register("Continue", () => this.ViewNavigator.ActivateNextView());
		}
	}	
}
