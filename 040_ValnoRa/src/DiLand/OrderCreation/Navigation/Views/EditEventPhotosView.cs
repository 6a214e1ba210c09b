namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
  using ValnoRa.Base.ComponentModel;
  using ValnoRa.DiLand.Library.Domain;
  using ValnoRa.DiLand.OrderCreation.Controls;
  using System.Windows;

  /// <summary>
  ///   Edit event photos view.
  /// </summary>
  public class EditEventPhotosView : OrderViewBase, IConfirmable
  {
    /// <summary>
    ///   Initializes static members of the <see cref = "EditEventPhotosView" /> class.
    /// </summary>
    static EditEventPhotosView()
    {
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditEventPhotosView), new FrameworkPropertyMetadata(typeof(EditEventPhotosView)));
    }

    /// <summary>
    ///   Initializes a new instance of the <see cref = "EditEventPhotosView" /> class.
    /// </summary>
    public EditEventPhotosView()
      : base(null)
    {
    }

    /// <summary>
    ///   Moves views forward or backward.
    /// </summary>
    /// <returns><c>true</c> if confirmed; otherwise, <c>false</c>.</returns>
    public bool Confirm()
    {
      // Always confirms. This view checks nothing before navigation continues.
      return true;
    }

    /// <summary>
    ///   Builds the visual tree for the <see cref = "T:System.Windows.Controls.Control" /> when a new <see
    ///    cref="P:System.Windows.Controls.Control.Template" /> is applied.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
    }
  }
}
