/*
 * Presents a correction as two routed commands, Increment and Decrement, that report a change of
 * one Step instead of altering a value themselves. Each executed command raises CorrectionChanged
 * with Step or its negation through DelegateUtils.RaiseSync, and both commands are always
 * executable. Correction is a plain string dependency property with an empty default that these
 * handlers never write.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ValnoRa.Base.Utils;

namespace ValnoRa.Base.Controls
{
  /// <summary>
  /// Interaction logic for CorrectionControl.xaml
  /// </summary>
  public partial class CorrectionControl : UserControl
  {
    public CorrectionControl()
    {
      InitializeComponent();
    }

    public static readonly DependencyProperty CorrectionProperty = DependencyProperty.Register("Correction", typeof(string), typeof(CorrectionControl), new UIPropertyMetadata(string.Empty));
    public static readonly RoutedCommand DecrementCommand = new RoutedCommand("Decrement", typeof(CorrectionControl));
    public static readonly RoutedCommand IncrementCommand = new RoutedCommand("Increment", typeof(CorrectionControl));
    /// <summary>
    /// Step defaults to 0, so until it is set both commands report a difference of zero.
    /// </summary>
    public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step", typeof(int), typeof(CorrectionControl), new UIPropertyMetadata(0));



    public event EventHandler<CorrectionChangedEventArgs> CorrectionChanged;

    public string Correction
    {
      get { return (string)GetValue(CorrectionProperty); }
      set { SetValue(CorrectionProperty, value); }
    }

    public int Step
    {
      get { return (int)GetValue(StepProperty); }
      set { SetValue(StepProperty, value); }
    }

    protected virtual void OnCorrectionChanged(CorrectionChangedEventArgs e)
    {
      DelegateUtils.RaiseSync(CorrectionChanged, this, e);
    }
    #region Event handlers

    private void CanDecrement(object sender, CanExecuteRoutedEventArgs e)
    {
      // Both commands stay enabled whatever Step or Correction hold.
      e.CanExecute = true;
    }

    private void CanIncrement(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = true;
    }

    private void Decrement(object sender, ExecutedRoutedEventArgs e)
    {
      // With Step 5, Decrement reports -5 and Increment reports 5.
      OnCorrectionChanged(new CorrectionChangedEventArgs(-1 * this.Step));
    }

    private void Increment(object sender, ExecutedRoutedEventArgs e)
    {
      OnCorrectionChanged(new CorrectionChangedEventArgs(this.Step));
    }

    #endregion
  }
}
