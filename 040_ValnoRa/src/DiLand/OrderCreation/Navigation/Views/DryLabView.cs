namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
  using DevExpress.Xpo;
  using ValnoRa.Base.Commanding;
  using ValnoRa.Base.Components;
  using ValnoRa.Base.IO;
  using ValnoRa.Base.Jobs;
  using ValnoRa.Base.Logging;
  using ValnoRa.Base.Utils;
  using ValnoRa.Base.Workers;
  using ValnoRa.DiLand.Library.Components;
  using ValnoRa.DiLand.Library.Domain;
  using ValnoRa.DiLand.Library.Jobs;
  using ValnoRa.DiLand.Library.Jobs.ImportOrdersJobActivities;
  using ValnoRa.DiLand.OrderCreation.Controls;
  using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
  using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
  using ValnoRa.DiLand.OrderCreation.ProcessView;
  using ValnoRa.DiLand.WindowsApp;
  using ValnoRa.DiLand.WindowsApp.Windows;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Media;
  using static ValnoRa.Base.Lang;

  /// <summary>
  ///   DryLab main view.
  /// </summary>
  public class DryLabView : DataOrderViewBase
  {
    /// <summary>
    ///   Dry Labs orders control.
    /// </summary>
    private readonly IDryLabOrders dryLabOrdersControl;

    /// <summary>
    ///   If <c>true</c> window deactivation will be ignored.
    /// </summary>
    private bool ignore;

    /// <summary>
    ///   Open SelvaLor Context Menu Button.
    /// </summary>
    private System.Windows.Controls.Button openSelvaLorContextMenuButton;

    /// <summary>
    ///   Resume Printer Queue Button.
    /// </summary>
    private System.Windows.Controls.Button resumePrinterQueueButton;

    /// <summary>
    ///   Search text control.
    /// </summary>
    private SearchTextControl searchTextControl;

    /// <summary>
    ///   Suspend Printer Queue Button.
    /// </summary>
    private System.Windows.Controls.Button suspendPrinterQueueButton;

    /// <summary>
    ///   Initializes static members of the <see cref = "DryLabView" /> class.
    /// </summary>
    static DryLabView()
    {
      // Points default style lookup at this type, so the theme template keyed by DryLabView is
      // used. OnApplyTemplate needs that template to supply every PART_ element it reads.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DryLabView), new FrameworkPropertyMetadata(typeof(DryLabView)));
    }

    /// <summary>
    ///   Initializes a new instance of the <see cref = "DryLabView" /> class.
    /// </summary>
    /// <param name = "dryLabOrdersControl">Dry Labs orders control.</param>
    public DryLabView(IDryLabOrders dryLabOrdersControl)
    {
      this.dryLabOrdersControl = dryLabOrdersControl;
    }

    /// <summary>
    ///   Gets the Download Orders Button visibility.
    /// </summary>
    public Visibility DownloadOrdersButtonVisibility
    {
      get
      {
        // The download button shows only when SelvaLor is enabled. The import button falls back to
        // this same result.
        if (!DomainHelper.IsSelvaLorEnabled())
        {
          return Visibility.Collapsed;
        }

        return Visibility.Visible;
      }
    }

    /// <summary>
    ///   Gets the Import Orders Button visibility.
    /// </summary>
    public Visibility ImportOrdersButtonVisibility
    {
      get
      {
        // With IsDSLab set, the import button shows even when SelvaLor is disabled. Otherwise it
        // follows the download button.
        if (DiLandApp.Core.SystemSettings.IsDSLab)
        {
          return Visibility.Visible;
        }

        return this.DownloadOrdersButtonVisibility;
      }
    }

    /// <summary>
    ///   Builds the visual tree for the <see cref = "T:System.Windows.Controls.Control" /> when a new <see
    ///    cref="P:System.Windows.Controls.Control.Template" /> is applied.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // A missing part gives null. The search control and the orders container are used at once,
      // so the template must supply both.
      this.openSelvaLorContextMenuButton = (Button)this.GetTemplateChild("PART_OpenSelvaLorContextMenuButton");
      this.searchTextControl = (SearchTextControl)this.GetTemplateChild("PART_SearchTextControl");
      this.searchTextControl.SearchTextChanged += this.WhenSearchTextChanged;
      this.suspendPrinterQueueButton = (Button)this.GetTemplateChild("PART_SuspendPrinterQueue");
      this.resumePrinterQueueButton = (Button)this.GetTemplateChild("PART_ResumePrinterQueue");

      var container = (Border)this.GetTemplateChild("PART_DryLabOrdersContainer");
      // The injected orders control is hosted in the template's border. It must be a
      // FrameworkElement or this cast throws.
      container.Child = (FrameworkElement)this.dryLabOrdersControl;
    }

    /// <summary>
    ///   Initializes the <see cref = "FirstViewBase" /> when it is loaded for the first time.
    /// </summary>
    protected override void OnLoaded()
    {
      base.OnLoaded();

      // Hooked on the main window so key presses are seen wherever focus is. OnUnloaded removes
      // this handler and the barcode handler, so a reloaded view is never subscribed twice.
      Application.Current.MainWindow.PreviewKeyDown += this.WhenPreviewKeyDown;
      // Runs after OnApplyTemplate has filled the button fields. The queue state may have changed
      // while the view was unloaded.
      this.UpdateSuspendAndResumeButtons();
      DiLandApp.Core.BarcodeScanner.BarcodeScanned += this.WhenBarcodeScanned;
    }

    /// <summary>
    ///   Unloads the <see cref = "FirstViewBase" />.
    /// </summary>
    protected override void OnUnloaded()
    {
      base.OnUnloaded();

      Application.Current.MainWindow.PreviewKeyDown -= this.WhenPreviewKeyDown;
      DiLandApp.Core.BarcodeScanner.BarcodeScanned -= this.WhenBarcodeScanned;
    }

    /// <summary>
    ///   Registers the commands defined in this view.
    /// </summary>
    /// <param name = "r">The registry.</param>
    protected override void RegisterCommands(CommandRegistry r)
    {
      base.RegisterCommands(r);

      r.Register("NewDryLabOrder", this.NewDryLabOrder);
      r.Register("NewDryLabCreativeOrder", this.NewDryLabCreativeOrder);
      r.Register("NewDryLabCreativeOrderEventNumbering", this.NewDryLabCreativeOrderEventNumbering);
      r.Register("OpenSettings", this.OpenSettings);
      r.Register("RefreshOrders", this.RefreshOrders);
      r.Register("NotifySelvaLorOrderStatus", this.NotifySelvaLorOrderStatus);
      r.Register("ImportOrders", this.ImportOrders);
      r.Register("SuspendPrinterQueue", this.SuspendPrinterQueue);
      r.Register("ResumePrinterQueue", this.ResumePrinterQueue);
      r.Register("OpenSelvaLorContextMenu", this.OpenSelvaLorContextMenu);
    }

    /// <summary>
    ///   Executes the import job selected by the user.
    /// </summary>
    private void ImportOrders()
    {
      // A null result means the dialog was cancelled, and nothing is imported.
      var directory = DialogUtils.SelectDirectory("ImportOrdersDirectory", null);
      if (directory != null)
      {
        var jobActivities = new List<ImportOrdersJobActivity>
                              {
                                new PhotoBookPlusDOrdersImportOrdersJobActivity(), new DiLandOrdersImportOrdersJobActivity(false)
                              };
        var directories = new[] { new DirectoryInfoEx(directory.FullName, false) };
        var job = new ImportOrdersJob(directories, false, ImportOrdersJobNextOperation.Ignore, () => false, jobActivities);
        JobExecution resultEx = ExecuteJobWindow.ExecuteJobEx(this, job, true);
        // Orders are reloaded only when the job succeeded and returned an ImportOrdersJobResult.
        // The message carries the count of imported orders.
        if (resultEx.Succedeed)
        {
          var result = resultEx.Result as ImportOrdersJobResult;
          if (result != null)
          {
            // Mostra il numero di ordini importati
            ViewUtils.ShowMessage(this, LocManager.GetString("S_Views_Orders_ImportOrders_Result", result.ImportedOrders.Count), MessageBoxButton.OK, x => { });
            RefreshOrders();
          }
        }
      }
    }

    /// <summary>
    ///   Creates a new creative dry lab order.
    /// </summary>
    private void NewDryLabCreativeOrder()
    {
      ViewUtils.StartNewTask(this, "S_Views_DryLab_NewDryLabOrder", new DryLabNewCreativeOrderViewTask());
    }

    /// <summary>
    ///   Creates a new creative dry lab with event numbering order.
    /// </summary>
    private void NewDryLabCreativeOrderEventNumbering()
    {
      // The session is used only to read settings and check channels. It is disposed before the
      // new task starts.
      using (var session = new Session())
      {
        var settings = Settings.GetSettings(session);
        var channels = new List<OutputProfileChannel>
                         {
                           settings.EventContactSheetProduct.DefaultOutputProfileChannel,
                           settings.EventContactSheetProduct.AdditionalPrintOutputProfileChannel
                         };
        // Null channels are skipped. The order starts only if every non-null channel reports
        // IsAvailable.
        if (channels.Any(x => x != null && !x.IsAvailable()))
        {
          ViewUtils.ShowMessage(this, "S_Views_ProductIsNotAvailable");
          return;
        }
      }

      ViewUtils.StartNewTask(this, "S_Views_DryLab_NewDryLabOrder", new DryLabNewCreativeOrderViewTask { EventNumbering = true });
    }

    /// <summary>
    ///   Displays the photo sources selection panel.
    /// </summary>
    private void NewDryLabOrder()
    {
      // With this setting on, the photo source panel is bypassed and a creative order starts
      // directly.
      if (DiLandApp.Core.Settings.PJP)
      {
        this.NewDryLabCreativeOrder();
      }
      else
      {
        var panel = new SelectDryLabPhotoSourceControl(
          source =>
          {
            // Start a new task.
            ViewUtils.StartNewTask(this, "S_Views_DryLab_NewDryLabOrder", new DryLabNewOrderViewTask(source));
          });
        ViewUtils.OpenDialog(this, "S_Views_DryLab_SelectPhotoSource", panel, () => { });
      }
    }

    /// <summary>
    ///   Displays the downloading and uploading SelvaLorOnline orders window.
    /// </summary>
    private void NotifySelvaLorOrderStatus()
    {
      var view = new NotifySelvaLorOrderStatusProcessView();

      // Set while the dialog is open and cleared in its close callback. During that time window
      // deactivation is ignored.
      this.ignore = true;
      ViewUtils.OpenDialog(
        this, 
        "S_Views_DryLab_NotifySelvaLorOrderStatus", 
        view, 
        () =>
        {
          this.ignore = false;
        });
    }

    /// <summary>
    ///   The OpenSelvaLorContextMenu method.
    /// </summary>
    private void OpenSelvaLorContextMenu()
    {
      ViewUtils.OpenContextMenu(this.openSelvaLorContextMenuButton);
    }

    /// <summary>
    ///   Handles the open settings command; this view has no settings to open.
    /// </summary>
    private void OpenSettings()
    {
    }
     
    /// <summary>
    ///   Refrehes the orders list.
    /// </summary>
    private void RefreshOrders()
    {
      this.dryLabOrdersControl.ReloadAllOrders();
    }

    /// <summary>
    ///   Resumes the Printer Queue
    /// </summary>
    private void ResumePrinterQueue()
    {
      var queue = PrinterQueue.Instance;
      
      // Acts only when the queue is not running. A repeated click neither resumes again nor shows
      // the message.
      if (queue.Status != WorkerStatus.Started)
      {
        queue.Resume();

        this.UpdateSuspendAndResumeButtons();
        ViewUtils.DisplayMessage(this, "S_Views_DryLab_PrinterQueueIsActive");
      }
    }

    /// <summary>
    ///   Suspends the Printer Queue
    /// </summary>
    private void SuspendPrinterQueue()
    {
      var queue = PrinterQueue.Instance;
      // Acts only while the queue is running. A repeated click neither suspends again nor shows
      // the message.
      if (queue.Status == WorkerStatus.Started)
      {
        queue.Suspend();

        this.UpdateSuspendAndResumeButtons();
        ViewUtils.DisplayMessage(this, "S_Views_DryLab_PrinterQueueIsNotActive");
      }
    }

    /// <summary>
    ///   Updates the suspend and resume buttons.
    /// </summary>
    private void UpdateSuspendAndResumeButtons()
    {
      // The lit button marks the current state: resume while running, suspend otherwise. Both
      // template buttons must exist.
      if (PrinterQueue.Instance.Status == WorkerStatus.Started)
      {
        this.resumePrinterQueueButton.Background = (Brush)this.FindResource("DryLabStatusPrintingBrush");
        this.suspendPrinterQueueButton.Background = Brushes.Transparent;
      }
      else
      {
        this.resumePrinterQueueButton.Background = Brushes.Transparent;
        this.suspendPrinterQueueButton.Background = (Brush)this.FindResource("DryLabStatusPausedBrush");
      }
    }

    /// <summary>
    ///   Sets the search text.
    /// </summary>
    /// <param name = "sender">Arguments sender.</param>
    /// <param name = "e">The <see cref = "BarcodeEventArgs" /> instance containing the event data.</param>
    private void WhenBarcodeScanned(object sender, BarcodeEventArgs e)
    {
      // A scanned barcode replaces any typed search text.
      this.searchTextControl.SearchText = e.Barcode;
    }

    /// <summary>
    ///   Handles the keys press events.
    /// </summary>
    /// <param name = "sender">The sender.</param>
    /// <param name = "e">The <see cref = "KeyEventArgs" /> instance containing the event data.</param>
    private void WhenPreviewKeyDown(object sender, KeyEventArgs e)
    {
    }

    /// <summary>
    ///   Called when the search text changes.
    /// </summary>
    /// <param name = "sender">Arguments sender.</param>
    /// <param name = "e">The <see cref = "EventArgs" /> instance containing the event data.</param>
    private void WhenSearchTextChanged(object sender, EventArgs e)
    {
      // Filtering is left to the orders control, using the current text.
      this.dryLabOrdersControl.ApplyTextSearch(this.searchTextControl.SearchText);
    }
  }
}
