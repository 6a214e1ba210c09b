/*
 * Lets the user tune sticker cut-contour settings for each page of the current order line, shows
 * the contour drawn live, and exports the contours on confirm. Each displayed page gets its own
 * native Alvovex handle, held in alvovexHandle. LoadImage loads the image into that handle through
 * a job delayed 600 ms and sent back to the UI thread. UpdatePreview then copies the control
 * values onto the page, finds the contour and draws it into a hosted WinForms panel. The
 * isLoadingPreview flag blocks control events while DisplayPage pushes stored page values into the
 * controls. OnLoaded relies on OnApplyTemplate having run, and builds the option controls before
 * the first DisplayPage.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex;
using System.Windows.Forms.Integration;
using ValnoRa.Base.Logging;
using Xpo = DevExpress.Xpo;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.WindowsApp.Commands;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
  /// <summary>
  /// Previews sticker cut contours one page at a time through the native Alvovex library and writes one
  /// contour file per page into the order directory on confirm.
  /// </summary>
  public class AlvovexCutPreviewView : OrderViewBase, IConfirmable, ISupportsViewNavigator<OrderViewState>
  {
    /// <summary>
    /// Points the default style key at this type so the theme template holding the PART_ elements
    /// is applied.
    /// </summary>
    static AlvovexCutPreviewView()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(AlvovexCutPreviewView), new FrameworkPropertyMetadata(typeof(AlvovexCutPreviewView)));
    }

    public AlvovexCutPreviewView()
    {
    }

    /// <summary>
    /// Localized "page n of m" caption, set by DisplayPage.
    /// </summary>
    public string CurrentPageText
    {
      get { return (String)GetValue(CurrentPageTextProperty); }
      set { SetValue(CurrentPageTextProperty, value); }
    }

    public static readonly DependencyProperty CurrentPageTextProperty =
      DependencyProperty.Register("CurrentPageText", typeof(String), typeof(AlvovexCutPreviewView), new UIPropertyMetadata(""));

    private static readonly Action EmptyDelegate = delegate { };

    /// <summary>
    /// Supplies the view state from which the current order line and its pages are read; it must be
    /// set before OnLoaded, the page commands or Confirm run.
    /// </summary>
    public ViewNavigator<OrderViewState> Navigator { get; set; }

    /// <summary>
    /// Builds a fresh Alvovex handle for every page from the settings stored on that page, so pages
    /// that were never displayed still get a contour built with their stored values.
    /// </summary>
    public bool Confirm()
    {
      // tc hands out the scratch files the native library saves into; each one is copied to the
      // order directory inside this block, before tc is disposed.
      using (var tc = new TemporaryContext())
      {
        var lineToConfirm = Navigator.ViewState.GetCurrentOrderLine();
        foreach (var page in lineToConfirm.Pages)
        {
          var outputFile = page.Compose();
          var outputFileSize = ImagingUtils.GetImageSizeInPixel(outputFile.FullName);

          // The orientation passed to AlvovexNew follows the image's pixel aspect and is chosen by
          // the same rule as in LoadImage, so the export is traced the same way as the preview.
          var isImageHorizontal = outputFileSize.IsSizeHorizontal();

          ALVOVEX_ORIENTATION orientation;
          if (isImageHorizontal)
            orientation = ALVOVEX_ORIENTATION.ALVOVEX_ORIENTATION_PORTRAIT;
          else
            orientation = ALVOVEX_ORIENTATION.ALVOVEX_ORIENTATION_LANDSCAPE;

          // Initialize the dll
          if (alvovexHandle != IntPtr.Zero)
            AlvovexNativeMethods.AlvovexDelete(alvovexHandle);

          // Replacing the field means a pending preview load whose captured handle no longer
          // matches skips itself. The last page's handle stays in the field until OnUnloaded or
          // the next LoadImage deletes it. Printer and cutter come from the channel and profile
          // cached in OnLoaded, so Confirm depends on the view having been loaded.
          var alvovexPrinter = AlvovexNativeMethods.GetPrinterFromFormat(outputProfileChannel.LinkedOutputProfileChannel.Name);
          alvovexHandle = AlvovexNativeMethods.AlvovexNew(orientation, alvovexPrinter, (ALVOVEX_CUTTER)outputProfile.CutterType);

          // Load the image
          AlvovexNativeMethods.AlvovexLoadImage(alvovexHandle, outputFile.FullName);

          // Built from the stored page values with the same conversion as UpdatePreview. Threshold
          // keeps its integer part and is mapped onto 0–255, e.g. 5 gives 5*255/100 = 12. Space
          // and min size are scaled by ten and truncated, then multiplied by 300 and
          // integer-divided by 254. For example, a space of 1.5 gives 15*300/254 = 17, -2 gives
          // -6000/254 = -23 (truncated toward zero), and a min size of 5 gives 50*300/254 = 59.
          ALVOVEX_CONTOUR_OPTION contourOption = new ALVOVEX_CONTOUR_OPTION
          {
            b_hole = page.AlvovexCutHole,
            b_inverse = page.AlvovexCutInverse,
            b_extention = page.AlvovexCutExtention,
            b_optimization = page.AlvovexCutOptimization,
            threshold = (int)Math.Truncate(page.AlvovexCutThreshold) * 255 / 100,
            space = (int)Math.Truncate(page.AlvovexCutSpace * 10) * 300 / 254,
            min_size = (int)Math.Truncate(page.AlvovexCutMinSize * 10) * 300 / 254
          };

          // Verify page outline
          AlvovexNativeMethods.AlvovexFindContour(alvovexHandle, ref contourOption);

          var tmpCutInfoFile = tc.GetFile();
          AlvovexNativeMethods.AlvovexSaveContour(alvovexHandle, tmpCutInfoFile.FullName);

          // The file name is keyed by the page Oid, so confirming again replaces each page's
          // earlier contour file through CopyTo's overwrite flag.
          var destCutInfoFile = lineToConfirm.Order.Directory.GetChildFile(
            string.Format("Alvovex_{0}.txt", page.Oid));

          tmpCutInfoFile.CopyTo(destCutInfoFile.FullName, true);
        }
      }
      // Returns true whenever the loop completes; any exception from a step leaves the method
      // instead.
      return true;
    }

    #region Overrides

    /// <summary>
    /// The WinForms panel gives AlvovexDraw a window handle to draw on; WPF elements have no handle of
    /// their own.
    /// </summary>
    public override void OnApplyTemplate()
    {
      // The direct casts throw on a part of the wrong type, and a missing PART_WinFormsHost fails
      // at the Child assignment below.
      container = (Grid)GetTemplateChild("PART_Container");
      winFormsHost = (WindowsFormsHost)GetTemplateChild("PART_WinFormsHost");
      // A new panel is created on each template application and becomes the host's child; its
      // window handle is what UpdatePreview draws on.
      previewPanel = new System.Windows.Forms.Panel();
      winFormsHost.Child = previewPanel;

      cutOptionsContainer = (ContentControl)GetTemplateChild("PART_CutOptions");
    }

    protected override void OnLoaded()
    {
      base.OnLoaded();

      // The casts assume the current line uses a Alvovex output profile; any other profile type throws
      // here.
      outputProfileChannel = (AlvovexOutputProfileChannel)Navigator.ViewState.GetCurrentOrderLine().OutputProfileChannel;
      outputProfile = (AlvovexOutputProfile)outputProfileChannel.OutputProfile;

      // Must run before DisplayPage, which writes into the checkboxes, sliders and text boxes
      // created here.
      InitializeCutOptionsContainer();

      DisplayPage();
    }

    protected override void OnUnloaded()
    {
      base.OnUnloaded();

      // Hides the native panel; LoadImage makes it visible again for the next page.
      winFormsHost.Visibility = Visibility.Hidden;

      // Destroy worker object
      if (alvovexHandle != IntPtr.Zero)
      {
        AlvovexNativeMethods.AlvovexDelete(alvovexHandle);
        // Zeroing the field makes a still-pending load job find IntPtr.Zero and return, and makes
        // UpdatePreview return early.
        alvovexHandle = IntPtr.Zero;
      }
    }
    #endregion

    protected override void RegisterCommands(CommandRegistry r)
    {
      base.RegisterCommands(r);

      // pageIndex stays within 0..Pages.Count-1; at either end the command does nothing, so no
      // handle is rebuilt.
      r.Register("MoveToPreviousPage", () =>
      {
        if (pageIndex > 0)
        {
          pageIndex--;
          DisplayPage();
        }
      });

      r.Register("MoveToNextPage", () =>
      {
        var currentOrderLine = Navigator.ViewState.GetCurrentOrderLine();

        if (pageIndex < currentOrderLine.Pages.Count - 1)
        {
          pageIndex++;
          DisplayPage();
        }
      });
    }

    #region Private Methods

    private void CutOptionsCheckboxValueChanged(object sender, System.Windows.RoutedEventArgs e)
    {
      // DisplayPage sets the controls only after currentPage already points at the new page.
      // Without this check, each assignment would fire UpdatePreview. That would write every
      // control, some still holding the old page's values, onto the new page.
      if (isLoadingPreview)
        return;
      UpdatePreview();
    }

    private void CutOptionsSliderValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
    {
      // Same guard as the checkbox handler, for the three sliders.
      if (isLoadingPreview)
        return;
      UpdatePreview();
    }

    private void DisplayPage()
    {
      // Stays true until the delayed job in LoadImage has loaded the image and drawn once, so
      // edits during that wait are neither stored nor drawn.
      isLoadingPreview = true;
      var currentOrderLine = Navigator.ViewState.GetCurrentOrderLine();

      // Passes a one-based position, e.g. index 0 of a three-page line is formatted with 1 and 3.
      CurrentPageText = ViewState.LocManager.GetString("S_Views_EasyPrintViewPagesControl_CurrentPages", pageIndex + 1, currentOrderLine.Pages.Count);

      // Throws if pageIndex is out of range for this line, e.g. when the line has no pages.
      currentPage = currentOrderLine.Pages[pageIndex];
      var imagePath = currentPage.Compose();

      cbHole.IsChecked = currentPage.AlvovexCutHole;
      cbInverse.IsChecked = currentPage.AlvovexCutInverse;
      cbExtention.IsChecked = currentPage.AlvovexCutExtention;
      cbOptimization.IsChecked = currentPage.AlvovexCutOptimization;

      // A stored value outside a slider's range is coerced to the nearest end, and UpdatePreview
      // later writes that coerced value back onto the page.
      sliderThreshold.Value = currentPage.AlvovexCutThreshold;
      sliderSpace.Value = currentPage.AlvovexCutSpace;
      sliderMinSize.Value = currentPage.AlvovexCutMinSize;

      // The read-only boxes mirror the sliders: threshold uses default formatting, the other two
      // show one decimal.
      txtThreshold.Text = sliderThreshold.Value.ToString();
      txtSpace.Text = sliderSpace.Value.ToString("0.0");
      txtMinSize.Text = sliderMinSize.Value.ToString("0.0");

      // Rebuilds the native handle for this page and schedules the image load and the first draw.
      LoadImage(imagePath);
    }

    /// <summary>
    /// Builds the option panel in code and places it in PART_CutOptions. It holds four checkboxes,
    /// then three rows, each laid out as label, slider and read-only value box in equal star-width
    /// columns.
    /// </summary>
    private void InitializeCutOptionsContainer()
    {
      StackPanel stackPanel = new StackPanel
      {
        Orientation = Orientation.Vertical,
        Margin = new Thickness(5)
      };

      cbHole = new CheckBox()
      {
        Content = ViewState.LocManager.GetString("S_Views_AlvovexCutPreview_Hole")
      };

      cbInverse = new CheckBox()
      {
        Content = ViewState.LocManager.GetString("S_Views_AlvovexCutPreview_Inverse")
      };

      // Extention and optimization start checked, but DisplayPage replaces every initial value
      // with the page's stored one.
      cbExtention = new CheckBox()
      {
        Content = ViewState.LocManager.GetString("S_Views_AlvovexCutPreview_Extention"),
        IsChecked = true
      };

      cbOptimization = new CheckBox()
      {
        Content = ViewState.LocManager.GetString("S_Views_AlvovexCutPreview_Optimization"),
        IsChecked = true
      };

      Grid gridThreshold = new Grid
      {
        Margin = new Thickness(10, 10, 10, 10)
      };

      gridThreshold.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      gridThreshold.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      gridThreshold.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

      TextBlock lblThreshold = new TextBlock
      {
        Text = ViewState.LocManager.GetString("S_Views_AlvovexCutPreview_Threshold"),
        FontSize = 18d
      };

      // Threshold takes whole steps from 1 to 99. Space runs from -2 to 2 and min size from 0.1 to
      // 20, both in 0.1 steps. Snapping keeps dragged values on those ticks.
      sliderThreshold = new Slider()
      {
        Minimum = 1,
        Maximum = 99,

        IsSnapToTickEnabled = true,
        TickFrequency = 1,
        Value = 5,

        Margin = new Thickness(0, 0, 0, 0)
      };

      // The value boxes are disabled, so they only display what DisplayPage and UpdatePreview
      // write into them.
      txtThreshold = new TextBox
      {
        TextWrapping = TextWrapping.Wrap,
        Text = "",
        Width = 59,
        IsEnabled = false
      };

      gridThreshold.Children.Add(lblThreshold);
      gridThreshold.Children.Add(sliderThreshold);
      gridThreshold.Children.Add(txtThreshold);

      Grid.SetColumn(lblThreshold, 0);
      Grid.SetColumn(sliderThreshold, 1);
      Grid.SetColumn(txtThreshold, 2);

      Grid gridSpace = new Grid
      {
        Margin = new Thickness(10, 10, 10, 10)
      };

      gridSpace.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      gridSpace.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      gridSpace.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

      TextBlock lblSpace = new TextBlock
      {
        Text = ViewState.LocManager.GetString("S_Views_AlvovexCutPreview_Space"),
        FontSize = 18d,
      };

      sliderSpace = new Slider()
      {
        Minimum = -2,
        Maximum = 2,

        IsSnapToTickEnabled = true,
        TickFrequency = 0.1,
        Value = 1.5,

        Margin = new Thickness(0, 0, 0, 0)
      };

      txtSpace = new TextBox
      {
        TextWrapping = TextWrapping.Wrap,
        Text = "",
        Width = 59,
        IsEnabled = false
      };

      gridSpace.Children.Add(lblSpace);
      gridSpace.Children.Add(sliderSpace);
      gridSpace.Children.Add(txtSpace);

      Grid.SetColumn(lblSpace, 0);
      Grid.SetColumn(sliderSpace, 1);
      Grid.SetColumn(txtSpace, 2);

      Grid gridMinSize = new Grid
      {
        Margin = new Thickness(10, 10, 10, 10)
      };

      gridMinSize.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      gridMinSize.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      gridMinSize.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

      TextBlock lblMinSize = new TextBlock
      {
        Text = ViewState.LocManager.GetString("S_Views_AlvovexCutPreview_MinSize"),
        FontSize = 18d
      };

      sliderMinSize = new Slider()
      {
        Minimum = 0.1,
        Maximum = 20,

        IsSnapToTickEnabled = true,
        TickFrequency = 0.1,
        Value = 5,

        Margin = new Thickness(0, 0, 0, 0)
      };

      txtMinSize = new TextBox
      {
        TextWrapping = TextWrapping.Wrap,
        Text = "",
        Width = 59,
        IsEnabled = false
      };

      gridMinSize.Children.Add(lblMinSize);
      gridMinSize.Children.Add(sliderMinSize);
      gridMinSize.Children.Add(txtMinSize);

      Grid.SetColumn(lblMinSize, 0);
      Grid.SetColumn(sliderMinSize, 1);
      Grid.SetColumn(txtMinSize, 2);

      stackPanel.Children.Add(cbHole);
      stackPanel.Children.Add(cbInverse);
      stackPanel.Children.Add(cbExtention);
      stackPanel.Children.Add(cbOptimization);

      stackPanel.Children.Add(gridThreshold);
      stackPanel.Children.Add(gridSpace);
      stackPanel.Children.Add(gridMinSize);

      cutOptionsContainer.Content = stackPanel;

      // Handlers are attached last, after every initial value is set, so building the panel
      // triggers no preview.
      cbHole.Checked += CutOptionsCheckboxValueChanged;
      cbHole.Unchecked += CutOptionsCheckboxValueChanged;
      cbInverse.Checked += CutOptionsCheckboxValueChanged;
      cbInverse.Unchecked += CutOptionsCheckboxValueChanged;
      cbExtention.Checked += CutOptionsCheckboxValueChanged;
      cbExtention.Unchecked += CutOptionsCheckboxValueChanged;
      cbOptimization.Checked += CutOptionsCheckboxValueChanged;
      cbOptimization.Unchecked += CutOptionsCheckboxValueChanged;

      sliderThreshold.ValueChanged += CutOptionsSliderValueChanged;
      sliderSpace.ValueChanged += CutOptionsSliderValueChanged;
      sliderMinSize.ValueChanged += CutOptionsSliderValueChanged;
    }

    /// <summary>
    /// Recreates the native handle for the given image and sizes the preview host from the printer
    /// page the handle reports. Loading the image and drawing are deferred to a job.
    /// </summary>
    private void LoadImage(FileInfoEx imagePath)
    {
      var outputFileSize = ImagingUtils.GetImageSizeInPixel(imagePath.FullName);
      var isImageHorizontal = outputFileSize.IsSizeHorizontal();

      ALVOVEX_ORIENTATION orientation;
      if (isImageHorizontal)
        orientation = ALVOVEX_ORIENTATION.ALVOVEX_ORIENTATION_PORTRAIT;
      else
        orientation = ALVOVEX_ORIENTATION.ALVOVEX_ORIENTATION_LANDSCAPE;

      // Initialize the dll
      if (alvovexHandle != IntPtr.Zero)
        AlvovexNativeMethods.AlvovexDelete(alvovexHandle);

      var alvovexPrinter = AlvovexNativeMethods.GetPrinterFromFormat(outputProfileChannel.LinkedOutputProfileChannel.Name);
      alvovexHandle = AlvovexNativeMethods.AlvovexNew(orientation, alvovexPrinter, (ALVOVEX_CUTTER)outputProfile.CutterType);

      // Find Layout size supported by the drivers
      int printerPageWidth = AlvovexNativeMethods.AlvovexGetWidth(alvovexHandle);
      int printerPageHeight = AlvovexNativeMethods.AlvovexGetHeight(alvovexHandle);

      // GetInnerSize is given the printer page size and the container's current rendered size. Its
      // result sizes both the WPF host and the WinForms panel, the panel truncated to whole
      // pixels.
      var previewPanelSize = new System.Windows.Size(printerPageWidth, printerPageHeight).GetInnerSize(new System.Windows.Size(container.ActualWidth, container.ActualHeight));
      winFormsHost.Width = previewPanelSize.Width;
      winFormsHost.Height = previewPanelSize.Height;
      previewPanel.Width = (int)(winFormsHost.Width);
      previewPanel.Height = (int)(winFormsHost.Height);

      winFormsHost.Visibility = Visibility.Visible;

      // Load the image
      var handleToLoad = alvovexHandle;
      // The job waits 600 ms on the scheduler, then Invoke runs the load and draw synchronously on
      // the UI thread, where the handle field is also written.
      scheduler.ScheduleAfter(TimeSpan.FromMilliseconds(600), new RelayJob(() =>
      {
        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
        {
          // The handle is deleted on the UI thread when the view unloads or the page changes.
          if (alvovexHandle == IntPtr.Zero || alvovexHandle != handleToLoad)
            return;

          AlvovexNativeMethods.AlvovexLoadImage(handleToLoad, imagePath.FullName);

          // This first draw also writes the controls, which now hold this page's values, back onto
          // the page.
          UpdatePreview();

          // Cleared only after the first draw. If the guard above returns, the flag stays set
          // until a later DisplayPage's job clears it.
          isLoadingPreview = false;
        }));
      }));
    }

    /// <summary>
    /// Copies the current control values onto currentPage, recomputes the contour from them and
    /// paints it onto the preview panel. Called by the control handlers and by the load job.
    /// </summary>
    private void UpdatePreview()
    {
      // Before load or after unload there is no panel to draw on.
      if (!IsLoaded)
        return;

      // Initialize the dll
      if (alvovexHandle == IntPtr.Zero)
        return;

      txtThreshold.Text = sliderThreshold.Value.ToString();
      txtSpace.Text = sliderSpace.Value.ToString("0.0");
      txtMinSize.Text = sliderMinSize.Value.ToString("0.0");

      // Storing the values on the page is what lets Confirm and later visits to this page reuse
      // them.
      currentPage.AlvovexCutHole = cbHole.IsChecked.Value;
      currentPage.AlvovexCutInverse = cbInverse.IsChecked.Value;
      currentPage.AlvovexCutExtention = cbExtention.IsChecked.Value;
      currentPage.AlvovexCutOptimization = cbOptimization.IsChecked.Value;
      currentPage.AlvovexCutThreshold = sliderThreshold.Value;
      currentPage.AlvovexCutSpace = sliderSpace.Value;
      currentPage.AlvovexCutMinSize = sliderMinSize.Value;

      // Same conversion as in Confirm, so the exported contour uses the values the preview used.
      ALVOVEX_CONTOUR_OPTION contourOption = new ALVOVEX_CONTOUR_OPTION
      {
        b_hole = cbHole.IsChecked.Value,
        b_inverse = cbInverse.IsChecked.Value,
        b_extention = cbExtention.IsChecked.Value,
        b_optimization = cbOptimization.IsChecked.Value,
        threshold = (int)Math.Truncate(sliderThreshold.Value) * 255 / 100,
        space = (int)Math.Truncate(sliderSpace.Value * 10) * 300 / 254,
        min_size = (int)Math.Truncate(sliderMinSize.Value * 10) * 300 / 254
      };

      // Verify page outline
      var res = AlvovexNativeMethods.AlvovexFindContour(alvovexHandle, ref contourOption);

      // Draws through a GDI device context taken from the panel's window handle; the context is
      // released right after AlvovexDraw.
      IntPtr ptr = previewPanel.Handle;
      System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(ptr);
      IntPtr hdc = graphics.GetHdc();
      var res2 = AlvovexNativeMethods.AlvovexDraw(alvovexHandle, hdc, ALVOVEX_DRAW_MODE.ALVOVEX_DRAW_MODE_CONTOUR);
      graphics.ReleaseHdc(hdc);

      // Both native return codes are only logged; neither changes the flow.
      Logger.Info("UpdatePreview", LogParams.Add("FindContoursResult", res).And("DrawImageResult", res2));
    }

    #endregion

    #region Private Fields

    /// <summary>
    /// Runs LoadImage's delayed jobs, which return to the UI thread through the dispatcher.
    /// </summary>
    private readonly JobScheduler scheduler = new JobScheduler();

    /// <summary>
    /// Handle to use the Alvovex native functions
    /// </summary>
    private IntPtr alvovexHandle = IntPtr.Zero;

    /// <summary>
    /// Indicates the index of the page which is being configured
    /// </summary>
    private int pageIndex;

    /// <summary>
    /// The page DisplayPage selected; UpdatePreview writes the control values onto it.
    /// </summary>
    private OrderPage currentPage;

    /// <summary>
    /// Window that AlvovexDraw paints into, created in OnApplyTemplate.
    /// </summary>
    private System.Windows.Forms.Panel previewPanel;

    private WindowsFormsHost winFormsHost;

    /// <summary>
    /// Cast from the current line in OnLoaded; with the channel below, it supplies the cutter type
    /// and printer for every new handle.
    /// </summary>
    private AlvovexOutputProfile outputProfile;

    private AlvovexOutputProfileChannel outputProfileChannel;

    private ContentControl cutOptionsContainer;

    private CheckBox cbHole;
    private CheckBox cbInverse;
    private CheckBox cbExtention;
    private CheckBox cbOptimization;

    private Slider sliderThreshold;
    private Slider sliderSpace;
    private Slider sliderMinSize;

    private TextBox txtThreshold;
    private TextBox txtSpace;
    private TextBox txtMinSize;

    /// <summary>
    /// Its rendered size bounds the preview host in LoadImage.
    /// </summary>
    private Grid container;

    /// <summary>
    /// Set by DisplayPage, cleared by the load job's UI-thread callback, and read by the control
    /// handlers.
    /// </summary>
    private volatile bool isLoadingPreview;

    #endregion
  }
}
