namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
  using ValnoRa.Base;
  using ValnoRa.Base.ComponentModel;
  using static ValnoRa.Base.Lang;
  using ValnoRa.Base.Logging;
  using ValnoRa.Base.Utils;
  using ValnoRa.DiLand.OrderCreation.Controls;
  using ValnoRa.DiLand.WindowsApp;
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media.Imaging;
  using ValnoRa.DiLand.WindowsApp.Commands;

  /// <summary>
  ///   Enter value view.
  /// </summary>
  public class InputValueView : OrderViewBase, IConfirmable, IBarcodeReceiver
  {
    /// <summary>
    ///   The default value.
    /// </summary>
    private readonly string defaultValue;

    /// <summary>
    ///   The view header.
    /// </summary>
    private readonly string header;

    /// <summary>
    ///   The view icon.
    /// </summary>
    private readonly BitmapSource icon;

    /// <summary>
    ///   The input value type.
    /// </summary>
    private readonly InputValueType inputValueType;

    /// <summary>
    ///   The on confirm callback.
    /// </summary>
    private readonly Func<DependencyObject, string, bool> onConfirm;

    /// <summary>
    ///   The details TextBlock.
    /// </summary>
    private TextBlock headerDetailsTextBox;

    /// <summary>
    ///   The contained content control.
    /// </summary>
    private HeaderedContentControl headeredContentControl;

    /// <summary>
    ///   The image.
    /// </summary>
    private Image image;

    /// <summary>
    ///   The info TextBlock.
    /// </summary>
    private TextBlock infoTextBlock;

    /// <summary>
    ///   The input max lenght.
    /// </summary>
    private int maxLength;

    /// <summary>
    ///   The password box.
    /// </summary>
    private PasswordBox passwordBox;

    /// <summary>
    ///   The text box.
    /// </summary>
    private TextBox textBox;

    /// <summary>
    ///   Initializes static members of the <see cref = "InputValueView" /> class.
    /// </summary>
    static InputValueView()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(InputValueView), new FrameworkPropertyMetadata(typeof(InputValueView)));
    }

    /// <summary>
    ///   Initializes a new instance of the <see cref = "InputValueView" /> class.
    /// </summary>
    /// <param name = "header">The view header.</param>
    /// <param name = "icon">The view icon.</param>
    /// <param name = "defaultValue">The default value.</param>
    /// <param name = "inputValueType">Type of the input value.</param>
    /// <param name = "maxLength">Input maximum length.</param>
    /// <param name = "onConfirm">Callback executed when confirmed.</param>
    public InputValueView(string header, BitmapSource icon, string defaultValue, InputValueType inputValueType, int maxLength, Func<DependencyObject, string, bool> onConfirm)
      : base(null)
    {
      this.header = header;
      this.icon = icon;
      this.defaultValue = defaultValue;
      this.inputValueType = inputValueType;
      // A value of zero or less leaves the template's MaxLength as it is and shows no
      // remaining-chars count.
      this.maxLength = maxLength;
      this.onConfirm = onConfirm;
    }

    /// <summary>
    ///   Moves views forward or backward.
    /// </summary>
    /// <returns><c>true</c> if confirmed; otherwise, <c>false</c>.</returns>
    public bool Confirm()
    {
      this.Logger.Info("Confirm");
      // The text box is read first even for passwords, so it must exist in every mode. Text input
      // is trimmed. The password replaces it untrimmed.
      var value = this.textBox.Text.Trim();
      if (this.inputValueType == InputValueType.Password)
      {
        value = this.passwordBox.Password;
      }

      // The callback's result becomes the confirm result, so it decides whether the view moves on.
      return this.onConfirm(this, value);
    }

    /// <summary>
    ///   Manages received barcode.
    /// </summary>
    /// <param name = "barcode">Received barcode.</param>
    /// <returns><c>true</c> if barcode is managed, <c>false</c> otherwise.</returns>
    public bool ManageBarcode(string barcode)
    {
      this.Logger.Info("ManageBarcode");
      // A null barcode becomes empty, and the text is kept to its leftmost 12 characters before it
      // is shown and confirmed.
      var text = barcode.OrDefault(string.Empty).Left(12);
      this.textBox.Text = text;

      this.onConfirm(this, text);

      // Reports the barcode as handled whatever the callback returned.
      return true;
    }

    /// <summary>
    ///   Builds the visual tree for the <see cref = "T:System.Windows.Controls.Control" /> when a new <see
    ///    cref="P:System.Windows.Controls.Control.Template" /> is applied.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      this.headerDetailsTextBox = (TextBlock)this.GetTemplateChild("PART_HeaderDetails");
      this.headeredContentControl = (HeaderedContentControl)this.GetTemplateChild("PART_HeaderedContentControl");
      this.textBox = (TextBox)this.GetTemplateChild("PART_TextBox");
      this.textBox.TextChanged += this.WhenTextBoxTextChanged;
      // Set after subscribing, so TextChanged fires. The info block is not fetched yet, so the
      // call below does the first count.
      this.textBox.Text = this.defaultValue;

      if (this.maxLength > 0)
      {
        this.textBox.MaxLength = this.maxLength;
      }

      this.infoTextBlock = this.GetTemplateChild("PART_InfoTextBlock") as TextBlock;
      // Needed because the default value was assigned before infoTextBlock existed.
      this.UpdateInfoTextBlock();

      this.passwordBox = (PasswordBox)this.GetTemplateChild("PART_PasswordBox");
      this.image = this.GetTemplateChild("PART_Image") as Image;
      // Both inputs start hidden, and the switch reveals only the one for this type. An unlisted
      // type leaves both hidden.
      this.textBox.Visibility = Visibility.Collapsed;
      this.passwordBox.Visibility = Visibility.Collapsed;

      switch (this.inputValueType)
      {
        case InputValueType.Text:
          this.textBox.Visibility = Visibility.Visible;
          break;
        case InputValueType.Password:
          this.passwordBox.Visibility = Visibility.Visible;
          break;
        case InputValueType.Multiline:
          this.textBox.Visibility = Visibility.Visible;
          this.textBox.TextWrapping = TextWrapping.Wrap;
          this.textBox.AcceptsReturn = true;
          // Multiline lets the content stretch vertically so the wrapped text box can grow.
          this.headeredContentControl.VerticalAlignment = VerticalAlignment.Stretch;
          break;
      }
    }

    /// <summary>
    ///   Called when the page is focused.
    /// </summary>
    public override void OnFocused()
    {
      // Focus errors are logged, not rethrown.
      try
      {
        base.OnFocused();
        if (this.inputValueType == InputValueType.Password)
        {
          this.passwordBox.Focus();
        }
        else if (this.textBox != null)
        {
          this.textBox.Focus();
        }
      }
      catch (Exception ex)
      {
        DiLandApp.Core.Logger.Error(ex);
      }
    }

    /// <summary>
    ///   Initializes the <see cref = "FirstViewBase" /> when it is loaded for the first time.
    /// </summary>
    protected override void OnLoaded()
    {
      try
      {
        base.OnLoaded();

        // The header must not be null. Any exception here is logged and the icon step below is
        // skipped.
        if (this.header.Contains(Environment.NewLine))
        {
          // Se nell'header è presente un'andata a capo, il testo viene mostrato in un oggetto TextBlock,
          // dove può contenere testo formattato attraverso le stesse formattazioni utilizzate nei labels.

          var details = LocManager.GetString(this.header);
          var inlines = WpfUtils.GetFormattedInlines(details);
          this.headerDetailsTextBox.Inlines.AddRange(inlines);
          this.headerDetailsTextBox.Visibility = Visibility.Visible;
        }
        else
        {
          this.headeredContentControl.Header = LocManager.GetString(this.header);
        }
        
        // Without an icon the image is collapsed so it takes no space.
        if (this.icon != null)
        {
          this.image.Source = this.icon;
        }
        else
        {
          this.image.Visibility = Visibility.Collapsed;
        }
      }
      catch (Exception ex)
      {
        DiLandApp.Core.Logger.Error(ex);
      }
    }

    /// <summary>
    ///   Updates the informations text block.
    /// </summary>
    private void UpdateInfoTextBlock()
    {
      if (this.maxLength > 0 && this.infoTextBlock != null)
      {
        // Uses the box's own MaxLength. For example, a limit of 20 with "Hello" typed shows 15
        // remaining.
        var remaining = this.textBox.MaxLength - this.textBox.Text.Length;
        this.infoTextBlock.Text = LocManager.GetString("S_Views_InputValue_RemainingChars", remaining);
      }
    }

    /// <summary>
    ///   The WhenTextBoxTextChanged.
    /// </summary>
    /// <param name = "sender">The sender.</param>
    /// <param name = "e">The e.</param>
    private void WhenTextBoxTextChanged(object sender, TextChangedEventArgs e)
    {
      this.UpdateInfoTextBlock();
    }
  }
}
