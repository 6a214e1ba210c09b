namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
  using ValnoRa.Base.ComponentModel;
  using ValnoRa.Base.Utils;
  using ValnoRa.DiLand.Library.Domain;
  using ValnoRa.DiLand.OrderCreation.Controls;
  using System;
  using System.Windows;
  using System.Windows.Controls;

  /// <summary>
  ///   Export event photos parameters view.
  /// </summary>
  public class ExportEventPhotosParamsView : OrderViewBase, IConfirmable
  {
    /// <summary>
    ///   List box for correction selection.
    /// </summary>
    private ListBox correctionSelector;

    /// <summary>
    ///   List box for crop mode selection.
    /// </summary>
    private ListBox cropModeSelector;

    /// <summary>
    ///   List box for directory structure selection.
    /// </summary>
    private ListBox directoryStructureSelector;

    /// <summary>
    ///   List box for max size selection.
    /// </summary>
    private ListBox maxSizeSelector;

    /// <summary>
    ///   Initializes static members of the <see cref = "ExportEventPhotosParamsView" /> class.
    /// </summary>
    static ExportEventPhotosParamsView()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ExportEventPhotosParamsView), new FrameworkPropertyMetadata(typeof(ExportEventPhotosParamsView)));
    }

    /// <summary>
    ///   Initializes a new instance of the <see cref = "ExportEventPhotosParamsView" /> class.
    /// </summary>
    public ExportEventPhotosParamsView()
      : base(null)
    {
    }

    /// <summary>
    ///   Moves views forward or backward.
    /// </summary>
    /// <returns><c>true</c> if confirmed; otherwise, <c>false</c>.</returns>
    public bool Confirm()
    {
      // A cancelled folder dialog leaves the params untouched and keeps this view active.
      var dir = DialogUtils.SelectDirectory("ExportEventPhotos", null);
      if (dir != null)
      {
        var p = ViewState.ExportEventPhotosParams;
        p.DestinationDirectory = dir.FullName;
        // Only index 1 enables corrections. Any other index, including -1 for no selection,
        // disables them.
        p.ApplyCorrections = this.correctionSelector.SelectedIndex == 1;
        // The selected item's Tag must hold an ExportEventPhotoCropMode name (case-sensitive) or
        // its numeric value, else Enum.Parse throws. An item must be selected in each parsed list.
        p.CropMode = (ExportEventPhotoCropMode)Enum.Parse(typeof(ExportEventPhotoCropMode), this.GetSelectedListBoxValue(this.cropModeSelector));
        // The Tag must be integer text. For example, a Tag of "1024" gives MaxSize 1024.
        p.MaxSize = int.Parse(this.GetSelectedListBoxValue(this.maxSizeSelector));
        p.DirectoryStructure =
          (ExportEventDrariNooryStructure)Enum.Parse(typeof(ExportEventDrariNooryStructure), this.GetSelectedListBoxValue(this.directoryStructureSelector));

        // Navigation happens here. The method returns false whether or not a folder was chosen.
        ViewNavigator.ActivateNextView();
        return false;
      }

      return false;
    }

    /// <summary>
    ///   Builds the visual tree for the <see cref = "T:System.Windows.Controls.Control" /> when a new <see
    ///    cref="P:System.Windows.Controls.Control.Template" /> is applied.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      this.cropModeSelector = (ListBox)this.GetTemplateChild("PART_CropModeSelector");
      this.correctionSelector = (ListBox)this.GetTemplateChild("PART_CorrectionSelector");
      this.maxSizeSelector = (ListBox)this.GetTemplateChild("PART_MaxSizeSelector");
      this.directoryStructureSelector = (ListBox)this.GetTemplateChild("PART_DirectoryStructureSelector");
    }

    /// <summary>
    ///   Gets the selected <paramref name="listBox"/> item tag value.
    /// </summary>
    /// <param name="listBox">The list box.</param>
    /// <returns>The tag value.</returns>
    private string GetSelectedListBoxValue(ListBox listBox)
    {
      var item = listBox.SelectedItem as ListBoxItem;
      if (item != null)
      {
        // Each selectable item needs a non-null Tag, since it is converted with ToString.
        return item.Tag.ToString();
      }

      return null;
    }
  }
}
