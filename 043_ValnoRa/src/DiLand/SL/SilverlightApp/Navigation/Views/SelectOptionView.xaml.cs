/*
 * Fills the panel sp with one button per option when the control loads, showing the localized
 * title and keeping the option's argument in the button's Tag. Clicking a button passes that
 * argument to the supplied callback.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using static ValnoRa.Base.Lang;
using System.Windows.Controls.Primitives;
using ValnoRa.Base.SL.Compatibility;

namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views {
  public partial class SelectOptionView : UserControl {
    private readonly Action<object> onSelect;
    private readonly ICollection<SelectOptionItem> options;

    public SelectOptionView() {
      InitializeComponent();
    }

    /// <summary>
    /// Buttons are built in the Loaded handler rather than here, and that handler runs on every
    /// Loaded event.
    /// </summary>
    public SelectOptionView(ICollection<SelectOptionItem> options, Action<object> onSelect): this() {
      this.options = options;
      this.onSelect = onSelect;
      Loaded += SelectOptionView_Loaded;
    }

    void SelectOptionView_Loaded(object sender, RoutedEventArgs e) {
      // Clearing first keeps repeated Loaded events from adding duplicate buttons.
      sp.Children.Clear();
      foreach(var i in options) {
        Button link;
        sp.Children.Add(link = new Button {Content = LocManager.GetString(i.Title), Tag = i.Argument, Margin = (Thickness)this.FindResource("HalfMargin")});
        // The handler reads the argument back from the clicked button's Tag rather than from the
        // loop variable.
        link.Click += (sender1, e1) => {
          var button = (Button)sender1;
          var arg = button.Tag;
          onSelect(arg);
        };
      }
      sp.Margin = (Thickness)this.FindResource("NegativeHalfMargin");
    }
  }
}
