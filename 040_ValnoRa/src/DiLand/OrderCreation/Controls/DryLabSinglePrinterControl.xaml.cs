/*
 * Shows one print-queue printer as a drag-and-drop target and source, and keeps its look in step
 * with the printer's state. The printer-taking constructor binds the control to the printer and
 * subscribes to its events, so status changes recolor the background and document updates refresh
 * the panels. Document panel visibility is worked out on a thread-pool thread and applied on the
 * UI thread, while the color level bars are rebuilt directly. Dragging starts from the printing
 * panel with the printer's first document, and a drop on a control with the same output profile
 * reassigns that document to the target printer. The isDragEnter flag links the drag handlers to
 * the background color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp;
using System.Threading;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
  public partial class DryLabSinglePrinterControl : System.Windows.Controls.UserControl
  {
    /// <summary>
    /// Also becomes the DataContext, so markup bindings read from it; it stays null when only the
    /// parameterless constructor runs, a case GetNumberOfPrintsPerJobVisibility checks for.
    /// </summary>
    private readonly PrinterQueuePrinter printer;
    /// <summary>
    /// Maps the command names "SuspendOrResume" and "RemoveEnvelope" to this control's methods.
    /// </summary>
    private readonly CommandRegistry registry;
    /// <summary>
    /// True while an accepted payload hovers over the control; GetBackgroundByStatus then returns
    /// teal before checking any printer state.
    /// </summary>
    private bool isDragEnter;

    /// <summary>
    /// Drag payload: the document key, the source printer (compared by output profile on the
    /// target) and a callback the target runs after taking the document, so the source refreshes
    /// its own panels.
    /// </summary>
    private class PrinterQueueDocumentDataObject
    {
      public PrinterQueueDocumentDataObject(
        object documentOid,
        PrinterQueuePrinter printer,
        System.Action onUpdate)
      {
        DocumentOid = documentOid;
        Printer = printer;
        OnUpdate = onUpdate;
      }

      public object DocumentOid { get; private set; }
      public System.Action OnUpdate { get; private set; }
      public PrinterQueuePrinter Printer { get; private set; }
    }

    /// <summary>
    /// Defaults to Visible; the printer constructor collapses it when the printer does not support
    /// suspend and resume.
    /// </summary>
    public static readonly DependencyProperty SuspendAndResumeButtonVisibilityProperty =
      DependencyProperty.Register("SuspendAndResumeButtonVisibility", typeof(System.Windows.Visibility), typeof(DryLabSinglePrinterControl), new UIPropertyMetadata(System.Windows.Visibility.Visible));

    /// <summary>
    /// Wires drag and drop on the whole control but starts drags only from PrintingContainer; the
    /// color profile area is shown only when the feature flag is on.
    /// </summary>
    public DryLabSinglePrinterControl()
    {
      InitializeComponent();
      AllowDrop = true;
      Drop += WhenDrop;

      DragEnter += WhenDragEnter;
      DragLeave += WhenDragLeave;
      PrintingContainer.PreviewMouseDown += WhenPreviewMouseDown;
      ChangeProfileContainer.Visibility = DiLandApp.Core.Features.ChangePrinterQueuePrinterColorProfile ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Chains to this() first so drag handlers exist before the printer-specific setup runs.
    /// </summary>
    public DryLabSinglePrinterControl(PrinterQueuePrinter printer)
      : this()
    {
      this.printer = printer;
      DataContext = printer;
      // Starts the background document query and builds the color bars before the printer events
      // are subscribed below.
      UpdateDocuments();

      registry = new CommandRegistry(this);
      registry.Register("SuspendOrResume", SuspendOrResume);
      registry.Register("RemoveEnvelope", RemoveEnvelope);

      this.printer.PropertyChanged += WhenPrinterPropertyChanged;
      this.printer.DocumentUpdated += WhenPrinterDocumentUpdated;
      SuspendAndResumeButtonVisibility = this.printer.SupportsSuspendAndResume ? Visibility.Visible : Visibility.Collapsed;
      ChangeNumberOfPrintsPerJobButton.Visibility = GetNumberOfPrintsPerJobVisibility();
      UpdateBackground();
    }

    public Visibility SuspendAndResumeButtonVisibility
    {
      get { return (Visibility)GetValue(SuspendAndResumeButtonVisibilityProperty); }
      set { SetValue(SuspendAndResumeButtonVisibilityProperty, value); }
    }

    /// <summary>
    /// Only payloads of the private type whose printer has an equal OutputProfileKey are accepted;
    /// for example, a document dragged from a printer with a different profile key yields null, so
    /// there is no highlight and the drop does nothing.
    /// </summary>
    private PrinterQueueDocumentDataObject AcceptDataObject(IDataObject dataObject)
    {
      var data = dataObject.GetData(typeof(PrinterQueueDocumentDataObject)) as PrinterQueueDocumentDataObject;

      if (data != null && data.Printer.OutputProfileKey.Equals(printer.OutputProfileKey))
      {
        return data;
      }

      return null;
    }

    /// <summary>
    /// The order of checks sets priority: a paused printer whose Status is Error shows the paused
    /// brush, because the pause check returns first. Busy and Printing share one brush, and
    /// statuses not listed fall to the processed brush.
    /// </summary>
    private Brush GetBackgroundByStatus()
    {
      if (isDragEnter)
      {
        return Brushes.Teal;
      }

      if (!printer.IsPresent)
      {
        return (Brush)FindResource("DryLabStatusErrorBrush");
      }

      if (printer.IsInEvidence)
      {
        return (Brush)FindResource("DryLabStatusEvidenceBrush");
      }

      if (printer.IsPaused)
      {
        return (Brush)FindResource("DryLabStatusPausedBrush");
      }

      if (printer.HasToRemoveEnvelope)
      {
        return (Brush)FindResource("DryLabStatusHasToRemoveEnvelopeBrush");
      }

      switch (printer.Status)
      {
        case PrinterQueuePrinterStatus.Busy:
          return (Brush)FindResource("DryLabStatusPrintingBrush");
        case PrinterQueuePrinterStatus.Printing:
          return (Brush)FindResource("DryLabStatusPrintingBrush");
        case PrinterQueuePrinterStatus.Error:
          return (Brush)FindResource("DryLabStatusErrorBrush");
        case PrinterQueuePrinterStatus.Preparation:
          return (Brush)FindResource("DryLabStatusPreparationBrush");
        default:
          return (Brush)FindResource("DryLabStatusProcessedBrush");
      }
    }

    /// <summary>
    /// Visible only when batch printing is supported, a printer is set, the product family flag is
    /// on and the manufacturer string equals "IXVONO" exactly, since == on strings is
    /// case-sensitive.
    /// </summary>
    private Visibility GetNumberOfPrintsPerJobVisibility()
    {
      if (!DiLandApp.Core.Settings.SupportsBatchPrinting)
      {
        return Visibility.Collapsed;
      }

      if (printer == null)
      {
        return Visibility.Collapsed;
      }

      if (!DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
      {
        return Visibility.Collapsed;
      }

      if (printer.Manufacturer == "IXVONO")
      {
        return Visibility.Visible;
      }

      return Visibility.Collapsed;
    }

    /// <summary>
    /// Walks up the visual tree from the hit element until the generator maps an element to an
    /// item; returns null when nothing is hit or the walk reaches the ListBox itself.
    /// </summary>
    private object GetObjectDataFromPoint(ListBox source, System.Windows.Point point)
    {
      UIElement element = source.InputHitTest(point) as UIElement;

      if (element != null)
      {
        object data = DependencyProperty.UnsetValue;

        while (data == DependencyProperty.UnsetValue)
        {
          data = source.ItemContainerGenerator.ItemFromContainer(element);

          if (data == DependencyProperty.UnsetValue)
          {
            element = VisualTreeHelper.GetParent(element) as UIElement;
          }

          if (element == source)
          {
            return null;
          }
        }

        if (data != DependencyProperty.UnsetValue)
        {
          return data;
        }
      }

      return null;
    }

    /// <summary>
    /// Moves the document to this printer by rewriting its PrinterName and SerialNumber and
    /// clearing LastError in its own unit of work, all under PrintingSyncObject so other code
    /// holding that lock does not interleave.
    /// </summary>
    private void ImportDocument(object documentOid, int index)
    {
      lock (PrinterQueue.Instance.PrintingSyncObject)
      {
        using (UnitOfWork unitOfWork = new UnitOfWork())
        {
          var document = unitOfWork.GetObjectByKey<PrinterQueueDocument>(documentOid, true);
          document.PrinterName = printer.PrinterName;
          document.SerialNumber = printer.SerialNumber;
          document.LastError = null;
          unitOfWork.CommitChanges();
          UpdateDocuments();
        }
      }
    }

    private void RemoveEnvelope()
    {
      printer.ClearCurrentDocument();
    }

    /// <summary>
    /// Reached through the registry's "SuspendOrResume" command; the toggle is followed by
    /// RefreshProps on the printer.
    /// </summary>
    private void SuspendOrResume()
    {
      printer.IsPaused = !printer.IsPaused;
      printer.RefreshProps();
    }

    private void UpdateBackground()
    {
      Background = GetBackgroundByStatus();
    }

    /// <summary>
    /// Color bars are rebuilt here even when the document refresh below returns early because the
    /// mouse button is down.
    /// </summary>
    private void UpdateDocuments()
    {
      UpdateDocuments(true);

      UpdateRemainingColors();
    }

    /// <summary>
    /// Passing false skips the mouse check, which WhenPreviewMouseDown needs because it runs while
    /// the left button is still pressed.
    /// </summary>
    private void UpdateDocuments(bool controlMouse)
    {
      if (controlMouse && Mouse.LeftButton == MouseButtonState.Pressed)
      {
        //Non posso aggiornare la lista dei documenti della stampante se ho il tasto sinistro del mouse premuto
        // in quanto avvierebbe un drag drop, ma è già stato avviato quindi andremmo a bloccare la UI.
        return;
      }

      // The database count runs off the UI thread, and the visibility changes are sent back
      // through Dispatcher.Invoke because WPF elements may only be touched on their owning thread.
      System.Threading.ThreadPool.QueueUserWorkItem(delegate (object state)
      {
        var hasDocuments = false;

        using (var unitOfWork = new Session())
        {
          hasDocuments = printer.GetDocuments(unitOfWork).Count > 0;
        }

        Dispatcher.Invoke(new Action(delegate
        {
          DocumentsListBox.Visibility = System.Windows.Visibility.Collapsed;

          if (printer.HasToRemoveEnvelope)
          {
            //la stampante continua a stampare, va asciugando anche se segnala HasToRemoveEnvelope
            //ma mantiene status printing, quindi dobbiamo disabilitare il pausa/riprendi
            PrintingContainer.Visibility = System.Windows.Visibility.Visible;
            IsPrintingContainer.Visibility = System.Windows.Visibility.Collapsed;
            HasToRemoveEnvelopeContainer.Visibility = System.Windows.Visibility.Visible;
          }
          else
          {
            // The printing panel needs both at least one queued document and a non-empty
            // OrderLine1; otherwise the whole panel is hidden.
            if (hasDocuments && (!String.IsNullOrEmpty(printer.OrderLine1)))
            {
              PrintingContainer.Visibility = System.Windows.Visibility.Visible;
              IsPrintingContainer.Visibility = System.Windows.Visibility.Visible;
              HasToRemoveEnvelopeContainer.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
              PrintingContainer.Visibility = System.Windows.Visibility.Collapsed;
            }
          }
        }));
      });
    }

    /// <summary>
    /// Builds a fresh WrapPanel and assigns it last, so if an exception is logged the previously
    /// shown bars stay in place.
    /// </summary>
    private void UpdateRemainingColors()
    {
      try
      {
        var container = new WrapPanel();

        // Iterates a ToList copy, so changes to RemainingColors during the loop do not affect it.
        foreach (PrinterQueuePrinterColor color in System.Linq.Enumerable.ToList(printer.RemainingColors))
        {
          double level = color.Level;

          Grid colorContainer = new Grid();

          var level2 = level;
          // Clamps the level to 0..100 so star heights stay non-negative: 130 becomes 100 (row
          // heights 0* white, 100* colored), and 35 gives 65* white above 35* colored. The tooltip
          // shows the clamped value.
          if (level2 < 0)
          {
            level2 = 0;
          }

          if (level2 > 100)
          {
            level2 = 100;
          }
          colorContainer.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(100 - level2, GridUnitType.Star) });
          colorContainer.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(level2, GridUnitType.Star) });

          Grid backgroundGrid = new Grid() { Background = Brushes.White };
          Grid foregroundGrid = new Grid() { Background = color.Brush };
          Grid.SetRow(foregroundGrid, 1);

          colorContainer.Children.Add(backgroundGrid);
          colorContainer.Children.Add(foregroundGrid);

          colorContainer.Margin = new Thickness(10, 0, 0, 0);
          colorContainer.Height = 50;
          colorContainer.Width = 10;
          colorContainer.ToolTip = new TextBlock() { Text = color.Name + " (" + level2 + "%)", Padding = new Thickness(10) };

          container.Children.Add(colorContainer);
        }

        RemainingColorsContainer.Child = container;
      }
      catch (Exception e)
      {
        DiLandApp.Core.Logger.Error(e);
      }
    }

    /// <summary>
    /// A null selection means the dialog was cancelled; otherwise the file is copied into the
    /// profiles directory unless a matching file already exists there, and the printer is given
    /// only the file name.
    /// </summary>
    private void WhenChangeColorProfileButtonClick(object sender, RoutedEventArgs e)
    {
      var colorProfileFile = DialogUtils.SelectFileToOpen("ColorProfile", "(*.icc, *.icm)|*.icc;*.icm");

      if (colorProfileFile == null)
      {
        return;
      }

      var destinationFile = DiLandRepository.Current.ColorProfilesDirectory.GetExistingOrUniqueChildFile(colorProfileFile);

      if (!destinationFile.Exists)
      {
        colorProfileFile.CopyTo(destinationFile.FullName, true);
      }

      printer.SetColorProfile(destinationFile.Name);

      DiLandApp.Core.RefreshPrinterQueuePrinterRegistry();
    }

    private void WhenChangeNumberOfPrintsPerJobButtonClick(object sender, RoutedEventArgs e)
    {
      try
      {
        var content = new InputControl(printer.NumberOfPrintsPerJob.ToString(), false);

        // Text that does not parse as an int is ignored with no message, leaving the current
        // value.
        Action onOK = () =>
          {
            int numberOfPrintsPerJob;

            if (int.TryParse(content.TypedText, out numberOfPrintsPerJob))
            {
              printer.ChangeNumberOfPrintsPerJob(numberOfPrintsPerJob);
              printer.RefreshProps();
            }
          };

        ViewUtils.OpenDialog(this, "S_Messages_DryLabSinglePrinterControl_NumberOfPrintsPerJob", content, onOK, () => { });
      }
      catch (Exception exception)
      {
        DialogUtils.ShowException(this, exception);
      }
    }

    private void WhenChangeShortIdentifierButtonClick(object sender, RoutedEventArgs e)
    {
      try
      {
        var content = new InputControl(printer.ShortIdentifier, false);

        // Empty input changes nothing; more than three characters, or an identifier already used
        // by any registry printer, shows a message and stops.
        Action onOK = delegate
        {
          if (content.TypedText.Length > 0)
          {
            if (content.TypedText.Length > 3)
            {
              ViewUtils.ShowMessage(this, "S_Messages_DryLabSinglePrinterControl_MaxChars", MessageBoxButton.OK, result => { });
              return;
            }

            var printers = PrinterQueuePrinterRegistry.Instance.Printers;

            if (printers.Any(x => x.ShortIdentifier == content.TypedText))
            {
              ViewUtils.ShowMessage(this, "S_Messages_DryLabSinglePrinterControl_UniqueIdentifier", MessageBoxButton.OK, result => { });
              return;
            }

            printer.ChangeShortIdentifier(content.TypedText);
            printer.RefreshProps();
          }
        };

        ViewUtils.OpenDialog(this, "S_Texts_Name", content, onOK, () => { });
      }
      catch (Exception exception)
      {
        DialogUtils.ShowException(this, exception);
      }
    }

    private void WhenDocumentsListBoxPreviewDrop(object sender, DragEventArgs e)
    {
    }

    private void WhenDocumentsListBoxPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
    }

    private void WhenDragEnter(object sender, DragEventArgs e)
    {
      isDragEnter = AcceptDataObject(e.Data) != null;
      UpdateBackground();
    }

    private void WhenDragLeave(object sender, DragEventArgs e)
    {
      isDragEnter = false;
      UpdateBackground();
    }

    /// <summary>
    /// The payload is validated again here; if the document already carries this printer's name and
    /// serial number nothing is imported. Otherwise the source's OnUpdate callback runs after the
    /// import so the source control refreshes.
    /// </summary>
    private void WhenDrop(object sender, DragEventArgs e)
    {
      // Verify that this is a valid drop and then store the data object
      PrinterQueueDocumentDataObject data = AcceptDataObject(e.Data);
      if (data != null)
      {
        using (var uow = new Session())
        {
          var document = uow.GetObjectByKey<PrinterQueueDocument>(data.DocumentOid);
          if (!(document.PrinterName.Equals(printer.PrinterName) && document.SerialNumber.Equals(printer.SerialNumber)))
          {
            this.ImportDocument(document.Oid, 0);
            data.OnUpdate();
          }
        }
      }

      // Cleared on every drop, accepted or not, so the teal highlight never sticks.
      isDragEnter = false;
      UpdateBackground();
    }

    /// <summary>
    /// While the envelope flag is set, a press clears the current document instead of dragging.
    /// Otherwise the first document is dragged with Move; DoDragDrop blocks until the drag ends, so
    /// the session stays open for that time.
    /// </summary>
    private void WhenPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (printer.HasToRemoveEnvelope)
      {
        printer.ClearCurrentDocument();
        UpdateDocuments(false);
      }
      else
      {
        using (var uow = new Session())
        {
          var document = printer.GetDocuments(uow).FirstOrDefault();
          if (document != null)
          {
            var data = new PrinterQueueDocumentDataObject(document.Oid, printer, UpdateDocuments);

            DragDrop.DoDragDrop(this, data, DragDropEffects.Move);
          }
        }
      }
    }

    private void WhenPrinterDocumentUpdated(object sender, EventArgs e)
    {
      UpdateDocuments();
    }

    /// <summary>
    /// Only Status changes recolor here; other property names leave the background unchanged.
    /// </summary>
    private void WhenPrinterPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName.Equals("Status"))
      {
        UpdateBackground();
      }
    }

    private void WhenPrinterQueuePrinting(object sender, EventArgs e)
    {
      UpdateDocuments();
    }
  }
}
