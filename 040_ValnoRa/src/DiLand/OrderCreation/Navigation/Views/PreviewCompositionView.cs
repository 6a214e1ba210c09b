/*
 * Shows a preview of the current order line's composition and lets the user page through it,
 * change quantities, toggle passport delivery options and start tasks that edit the order.
 * OnApplyTemplate picks up the template parts and chooses which command panel receives buttons.
 * OnLoaded then reads the order line from the navigator's view state, sets the paging flags,
 * builds buttons from the product's composition actions and calls ResetView to create the preview
 * control. Each button's CommandParameter names a handler registered in RegisterCommands. Most
 * handlers start a SimpleViewTask of steps, while option toggles change Order flags and then
 * refresh button colours and the price through UpdateOptionButtons. Handlers read the orderLine
 * field, so they rely on OnLoaded having set it.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Controls;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.Views.PreviewCompositionControls;
using ValnoRa.DiLand.OrderCreation.LanrenexControls;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Confirm and Cancel return false to keep the user on this view while a message or
    /// confirmation is open. The confirmation callbacks then move the navigator themselves.
    /// </summary>
    public class PreviewCompositionView : OrderViewBase, ISupportsViewNavigator<OrderViewState>, IConfirmable,
        ICancellable
    {
        /// <summary>
        /// This <see cref="DependencyProperty"/> is bound to the <see cref="CurrentPageText"/> property.
        /// </summary>
        public static readonly DependencyProperty CurrentPageTextProperty = DependencyProperty.Register(
            "CurrentPageText", typeof (string), typeof (PreviewCompositionView), new UIPropertyMetadata(""));


        /// <summary>
        /// This <see cref="DependencyProperty"/> is bound to the <see cref="AlviVikSupportsPaging"/> property.
        /// </summary>
        public static readonly DependencyProperty AlviVikSupportsPagingProperty = DependencyProperty.Register(
            "AlviVikSupportsPaging", typeof (bool), typeof (PreviewCompositionView), new PropertyMetadata(false));


        /// <summary>
        /// This <see cref="DependencyProperty"/> is bound to the <see cref="Quantity"/> property.
        /// </summary>
        public static readonly DependencyProperty QuantityProperty = DependencyProperty.Register(
            "Quantity", typeof (int), typeof (PreviewCompositionView), new UIPropertyMetadata(0));

        /// <summary>
        /// This <see cref="DependencyProperty"/> is bound to the <see cref="SupportsFirstAndLastPages"/> property.
        /// </summary>
        public static readonly DependencyProperty SupportsFirstAndLastPagesProperty = DependencyProperty.Register(
            "SupportsFirstAndLastPages", typeof (bool), typeof (PreviewCompositionView),
            new UIPropertyMetadata(false));

        /// <summary>
        /// This <see cref="DependencyProperty"/> is bound to the <see cref="SupportsPaging"/> property.
        /// </summary>
        public static readonly DependencyProperty SupportsPagingProperty = DependencyProperty.Register(
            "SupportsPaging", typeof (bool), typeof (PreviewCompositionView), new UIPropertyMetadata(false));

        /// <summary>
        /// See the documentation of the corresponding <see cref="DependencyProperty"/>.
        /// </summary>
        public string CurrentPageText
        {
            // Mirrors the preview control's page text;
            // previewCompositionControl_CurrentPageTextChanged copies it over whenever the control
            // raises its change event.
            get { return (string) GetValue(CurrentPageTextProperty); }
            set { SetValue(CurrentPageTextProperty, value); }
        }

        /// <summary>
        /// See the documentation of the corresponding <see cref="DependencyProperty"/>.
        /// </summary>
        public bool AlviVikSupportsPaging
        {
            get { return (bool) GetValue(AlviVikSupportsPagingProperty); }
            set { SetValue(AlviVikSupportsPagingProperty, value); }
        }

        /// <summary>
        /// See the documentation of the corresponding <see cref="DependencyProperty"/>.
        /// </summary>
        public int Quantity
        {
            get { return (int) GetValue(QuantityProperty); }
            set { SetValue(QuantityProperty, value); }
        }

        /// <summary>
        /// See the documentation of the corresponding <see cref="DependencyProperty"/>.
        /// </summary>
        public bool SupportsFirstAndLastPages
        {
            get { return (bool) GetValue(SupportsFirstAndLastPagesProperty); }
            set { SetValue(SupportsFirstAndLastPagesProperty, value); }
        }

        /// <summary>
        /// See the documentation of the corresponding <see cref="DependencyProperty"/>.
        /// </summary>
        public bool SupportsPaging
        {
            get { return (bool) GetValue(SupportsPagingProperty); }
            set { SetValue(SupportsPagingProperty, value); }
        }


        /// <summary>
        /// Overriding the default style key makes WPF look up a style keyed by this type. That
        /// style's template must supply the PART_ elements that OnApplyTemplate reads.
        /// </summary>
        static PreviewCompositionView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (PreviewCompositionView),
                new FrameworkPropertyMetadata(typeof (PreviewCompositionView)));
        }

        public PreviewCompositionView()
            : base(null)
        {
        }

        #region Properties

        /// <summary>
        /// The visibility of the admin commands.
        /// </summary>
        public Visibility CommandsVisibility
        {
            // Computed on each read. Nothing in this class raises a change notification for it, so
            // a binding sees only the value current when it first evaluates.
            get { return DiLandApp.Core.SystemSettings.IsGalvorio ? Visibility.Collapsed : Visibility.Visible; }
        }

        /// <summary>
        /// Obtains the <see cref="ViewNavigator{TViewState}"/> associated with this view.
        /// </summary>
        public ViewNavigator<OrderViewState> Navigator { get; set; }


        /// <summary>
        /// Informs of whether the view allow for changes in the quantity of this product.
        /// </summary>
        public bool SupportsQuantity
        {
            // Quantity is locked when online passport or e-mail delivery is on. Those modes order
            // exactly one image, which UpdateCurrentPhotoForAlviVik sets to quantity 1. With no
            // order line loaded yet, quantity is allowed.
            get { return orderLine != null ? !orderLine.Order.OnlinePassport && !orderLine.Order.SendPassportPhotosViaEmail : true; }
        }

        #endregion

        #region ICancellable

        /// <summary>
        /// Implementation of <see cref="ICancellable.Cancel"/>.
        /// </summary>
        public bool Cancel()
        {
            // A user-customized flexy composition would be lost by leaving, so the view asks first
            // and returns false. If the user accepts, the callback moves back itself.
            var vn = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (vn != null && vn.ViewState.FlexyCompositionWasCustomizedByUser)
            {
                ViewUtils.ShowConfirmation(this, "S_Views_PreviewComposition_CancelViewConfirmation",
                    () => vn.ActivatePreviousView());
                return false;
            }
            // With no navigator, or no user customization, cancelling goes ahead at once.
            return true;
        }

        #endregion

        #region IConfirmable

        /// <summary>
        /// Implementation of <see cref="IConfirmable.Confirm"/>.
        /// </summary>
        public bool Confirm()
        {
            // Counts ordered prints over all pages. For example, pages with quantities 0, 2 and 1
            // give 3. A total of 0 blocks confirmation with a message. orderLine must already be
            // set by OnLoaded.
            int photoCount = orderLine.Pages.Sum(x => x.Quantity);
            if (photoCount == 0)
            {
                ViewUtils.DisplayMessage(this, "S_Messages_NoPhotosOrdered", null);
                return false;
            }

            // In AlviVik mode, an unavailable output channel produces a warning instead of a hard
            // stop. Once the user accepts, confirmed skips the check on the retried Confirm call
            // that ActivateNextView triggers.
            if (DiLandApp.Core.SystemSettings.IsAlviVik && !confirmed)
            {
                // The warning appears only when the product's default output profile channel
                // reports itself unavailable. Otherwise confirmation passes straight through.
                if (!orderLine.Product.DefaultOutputProfileChannel.IsAvailable())
                {
                    ViewUtils.ShowConfirmation(this, "S_Views_AlviVikIssuesOnConnectedPrintersWarning_Message2",
                        () =>
                        {
                            confirmed = true;
                            ViewNavigator.ActivateNextView();
                        });
                    return false;
                }

            }
            // Non-AlviVik modes, or AlviVik after the warning was accepted, confirm without any
            // channel check.
            return true;
        }

        #endregion

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // A direct cast: a missing part gives null, but a part of another type throws.
            // ResetView later sets this container's Child, so that method relies on the part being
            // present.
            previewCompositionContainer = (Decorator) GetTemplateChild("PART_PreviewCompositionContainer");

            if (DiLandApp.Core.SystemSettings.IsGalvorioOrWelsalio && previewCompositionContainer != null)
            {
                // Caps the preview height at 700 device-independent units on IsGalvorioOrWelsalio
                // systems; other systems keep the template's height.
                previewCompositionContainer.MaxHeight = 700;
            }

            // The following parts are read with "as", so a template that lacks one of them, or
            // supplies another type, yields null rather than an exception.
            changePassportPhotoDocumentContainer =
                GetTemplateChild("PART_ChangePassportPhotoDocumentContainer") as Panel;

            printButton = GetTemplateChild("PART_PrintButton") as Button;
            priceTextBlock = GetTemplateChild("PART_PriceTextBlock") as TextBlock;
      
            commandsPanel = GetTemplateChild("PART_CommandsPanel") as Panel;
            verticalCommandsPanel = GetTemplateChild("PART_VerticalCommandsPanel") as Panel;
            lanrenexCommandsPanel = GetTemplateChild("PART_LanrenexCommandsPanel") as Panel;
            
            // A direct cast, like the preview container. OnLoaded and GetViewPagesControl set this
            // grid's Background without a null check.
            gridContainer = (Grid)GetTemplateChild("PART_GridContainer");

            // Buttons go to the horizontal panel by default. AlviVik redirects them to the vertical
            // panel, but only when the template supplies one.
            commandsPanelToUse = commandsPanel;

            // Without a vertical panel the horizontal panel stays the target, even in AlviVik mode.
            if (verticalCommandsPanel == null)
                return;

            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                commandsPanelToUse = verticalCommandsPanel;

                // The vertical panel is shown only in AlviVik mode. In every other mode it is
                // collapsed below, and the buttons go to the horizontal panel.
                verticalCommandsPanel.Visibility = Visibility.Visible;
                return;
            }

            verticalCommandsPanel.Visibility = Visibility.Collapsed;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Any exception while loading is logged and swallowed, so the view stays open but may
            // be only partly built.
            try
            {
                var viewNavigator = ViewNavigator;

                // Without a navigator nothing is loaded, and orderLine keeps its previous value,
                // which is null on the first load.
                if (viewNavigator == null)
                {
                    return;
                }

                // This field is the shared order line that Confirm, ChangeQuantity,
                // ChangePaperType and the passport option handlers all read.
                orderLine = Navigator.ViewState.GetCurrentOrderLine();

                var customTitle = GetCustomViewTitle(orderLine);

                // A custom title replaces the enclosing OrderView's title. When GetCustomViewTitle
                // returns null or empty text, the existing title is kept.
                if (customTitle.HasContent())
                {
                    var orderView = WindowsUtils.FindAncestor<OrderView>(this);

                    if (orderView != null)
                    {
                        orderView.TitleTextBlock.Text = customTitle;
                    }
                }

                // SupportsQuantity depends on orderLine, which was only just set, so bindings are
                // told to read it again.
                OnPropertyChanged("SupportsQuantity");

                // For example, 3 pages give true and 2 pages give false.
                SupportsFirstAndLastPages = orderLine.Pages.Count > 2;

                // AlviVik binds paging to its own property so its template can place the paging
                // controls differently. Only one of the two properties is ever set.
                var supportsPaging = orderLine.Product.SupportsPagingInCompositionPreview && orderLine.Pages.Count > 1;

                if (DiLandApp.Core.SystemSettings.IsAlviVik)
                {
                    AlviVikSupportsPaging = supportsPaging;
                }
                else
                {
                    SupportsPaging = supportsPaging;
                }

                // Buttons are built only when the template has the horizontal panel. In AlviVik
                // mode they may still go to the vertical panel through commandsPanelToUse.
                if (commandsPanel != null)
                {
                    // A flexy composition offers only the switch-to-editor button, and only when
                    // the CreativeDesign licence and the edit setting are both on. This branch
                    // does not set actionsAdded.
                    if (orderLine.FlexyCompositionXml.HasContent())
                    {
                        if (DiLandApp.Core.LicensedFeatures.CreativeDesign &&
                            DiLandApp.Core.SystemSettings.CanEditFlexyCompositions)
                        {
                            commandsPanel.Children.Add(new Button
                            {
                                Content = LocManager.GetString("S_Views_EditViewPages_SwitchToEditor"),
                                Command = ApplicationCommands.New,
                                CommandParameter = "SwitchToEditor"
                            });
                        }
                    }
                    else if (!actionsAdded)
                    {

                        if (DiLandApp.Core.SystemSettings.IsAlviVik)
                        {
                            // The paper type button is added only when there is more than one
                            // paper type to cycle through. It starts with empty text, and
                            // UpdateOptionButtons later fills in the current paper type's name.
                            if (orderLine.Product.GetPaperTypes().Count > 1)
                            {
                                var button = new Button
                                {
                                    Content = String.Empty,
                                    Command = ApplicationCommands.New,
                                    CommandParameter = "ChangePaperType"
                                };
                                
                                commandsPanelToUse.Children.Add(button);

                                // A spacer border with the shared style follows each added button.
                                commandsPanelToUse.Children.Add(new Border {Style = (Style) FindResource("SpaceBorderStyle")});
                            }
                        }

                        //se em modo AlviVik ChangePhoto estiver na lista de ações disponíveis ela não aparecerá
                        var contain = new HashSet<string>();
                        // The set lists commands to skip. It is empty outside AlviVik mode, so
                        // there every composition action is offered unless a later rule removes
                        // it.
                        if (DiLandApp.Core.SystemSettings.IsAlviVik)
                        {
                            contain.Add("ChangePhoto");
                        }
                        // Counts summary lines that have a product. With more than one such line,
                        // the e-mail, ANTS and UKePassport actions are left out. For example, two
                        // product lines hide all three.
                        var showSendPassportPhotosViaEmail =
                            OrderSummaryHelper.GetOrderSummary(viewNavigator.ViewState, false).Lines
                                .Where(x => x.Product != null).Count() > 1;

                        foreach (var action in orderLine.Product.GetProductCompositionActions())
                        {
                            if (!contain.Contains(action.Command))
                            {
                                if (action.Command == "SendPassportPhotosViaEmail")
                                {
                                    if (showSendPassportPhotosViaEmail)
                                    {
                                        continue;
                                    }
                                }
                                // Country comes from the view state's international passport
                                // parameters, or is empty when there are none.
                                var country =
                                    viewNavigator.ViewState.InternationalPassportPhotosParams != null
                                    ? viewNavigator.ViewState.InternationalPassportPhotosParams.GetProperty<String>("Country", String.Empty)
                                    : String.Empty;

                                // ANTS is offered only for a single product line when the country
                                // is empty or France, compared ignoring case. For example,
                                // "france" keeps the button and "Spain" drops it.
                                if (action.Command == "ANTS"
                                    &&
                                    (showSendPassportPhotosViaEmail || (country.HasContent() &&
                                      !country.Equals("France", StringComparison.OrdinalIgnoreCase))))
                                {
                                    continue;
                                }

                                // The same rule as for ANTS, but the allowed country here is
                                // United Kingdom.
                                if (action.Command == "UKePassport"
                                    &&
                                    (showSendPassportPhotosViaEmail || (country.HasContent() &&
                                     !country.Equals("United Kingdom", StringComparison.OrdinalIgnoreCase))))
                                {
                                    continue;
                                }

                                // Every button uses ApplicationCommands.New. Its CommandParameter
                                // is the action's command string, which matches a name registered
                                // in RegisterCommands.
                                var button = new Button
                                {
                                    Content = LocManager.GetString(action.Text),
                                    Command = ApplicationCommands.New,
                                    CommandParameter = action.Command
                                };
                                // Highlighted actions get the selection colours from resources.
                                // For toggle actions, UpdateOptionButtons later overwrites these
                                // colours with the on/off colours.
                                if (action.Highlight)
                                {
                                    button.Background = new SolidColorBrush((Color)FindResource("ViewSelectionColor"));
                                    button.Foreground = new SolidColorBrush((Color)FindResource("ViewSelectionContrastColor"));
                                }

                                commandsPanelToUse.Children.Add(button);
                                commandsPanelToUse.Children.Add(new Border
                                {
                                    Style = (Style) FindResource("SpaceBorderStyle")
                                });
                            }
                        }

                        if (DiLandApp.Core.SystemSettings.IsAlviVik)
                        {
                            // The save button's text is the localized string in lower case, like
                            // the other AlviVik labels here.
                            var saveButton = new Button
                            {
                                Content = LocManager.GetString("S_Texts_Save").ToLowerInvariant(),
                                Command = ApplicationCommands.New,
                                CommandParameter = "SaveForLater"
                            };

                            commandsPanelToUse.Children.Add(saveButton);
                            commandsPanelToUse.Children.Add(new Border
                            {
                                Style = (Style)FindResource("SpaceBorderStyle")
                            });

                            // Without an order summary step, AlviVik prints directly from this
                            // view, so the print button is shown here.
                            if (!DiLandApp.Core.Settings.DisplayOrderSummary && printButton != null)
                            {
                                printButton.Content = LocManager.GetString("S_Texts_Print").ToLowerInvariant();
                                printButton.Visibility = Visibility.Visible;
                            }

                            // The passport document selector is shown only for international
                            // passport photo products in AlviVik mode.
                            if (changePassportPhotoDocumentContainer != null &&
                                orderLine.Product is InternationalPassportPhotoProduct)
                            {
                                changePassportPhotoDocumentContainer.Visibility = Visibility.Visible;
                            }
                        }

                        // Marks the action buttons as built, so a later OnLoaded does not add them
                        // a second time. The flexy branch above is not covered by this flag.
                        actionsAdded = true;
                    }
                }

                // The Lanrenex panel stays collapsed unless at least one button is added to it.
                if (lanrenexCommandsPanel != null)
                {
                    lanrenexCommandsPanel.Visibility = Visibility.Collapsed;

                    // In the flexy case, only the switch-to-editor button is added, gated by the
                    // CreativeDesign licence alone.
                    if (orderLine.FlexyCompositionXml.HasContent())
                    {
                        if (DiLandApp.Core.LicensedFeatures.CreativeDesign)
                        {
                            lanrenexCommandsPanel.Children.Add(new LanrenexButton
                            {
                                ButtonHelpText = LocManager.GetString("S_Views_EditViewPages_SwitchToEditor"),
                                ButtonCommand = "SwitchToEditor",
                                ButtonHeight = 90,
                                ButtonImage = "EditText"
                            });
                            lanrenexCommandsPanel.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Unlike the commands panel, the Lanrenex panel gets no AlviVik filters, no
                        // country or e-mail rules, and no actionsAdded guard.
                        foreach (var action in orderLine.Product.GetProductCompositionActions())
                        {
                            // Actions with no Lanrenex image fall back to the "About" image.
                            var image = String.IsNullOrEmpty(action.LanrenexImage) ? "About" : action.LanrenexImage;

                            // Each Lanrenex button is 90 units high and carries the action's
                            // command string, as the regular buttons do.
                            lanrenexCommandsPanel.Children.Add(new LanrenexButton
                            {
                                ButtonHelpText = LocManager.GetString(action.Text),
                                ButtonCommand = action.Command,
                                ButtonHeight = 90,
                                ButtonImage = image
                            });
                            lanrenexCommandsPanel.Visibility = Visibility.Visible;
                        }
                    }
                }
       
                // Products can ask to hide the gadget preview background for this order line, and
                // IxvonoQuickLab also clears it.
                if (!orderLine.Product.ShowGadgetPreviewBackground(orderLine))
                {
                    gridContainer.Background = null;
                }

                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
                {
                    gridContainer.Background = null;
                }

                gridContainer.Background = null;
                // Brings Quantity and the price into line with the order line. With per-line
                // pricing this also raises the quantity to the minimum: for example, minimum 5 and
                // quantity 2 become 5. On the first load previewCompositionControl is still null
                // here.
                ChangeQuantity(0);
                // Builds a new preview control. Its Loaded handler calls ChangeQuantity(0) again
                // once the control exists, so per-page quantities are shown too.
                ResetView();
            }
            catch (Exception ex)
            {
                // Errors are only logged; the user sees no message.
                DiLandApp.Core.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Each name registered here matches a CommandParameter string used on this view's buttons.
        /// </summary>
        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);

            // After each page move, ChangeQuantity(0) refreshes Quantity to show the newly current
            // page's quantity without changing it.
            r.Register("MoveToFirstPage", () =>
            {
                previewCompositionControl.MoveToFirstPage();
                ChangeQuantity(0);
            });

            r.Register("MoveToPreviousPage", () =>
            {
                previewCompositionControl.MoveToPreviousPage();
                ChangeQuantity(0);
            });

            r.Register("MoveToNextPage", () =>
            {
                previewCompositionControl.MoveToNextPage();
                ChangeQuantity(0);
            });

            r.Register("MoveToLastPage", () =>
            {
                previewCompositionControl.MoveToLastPage();
                ChangeQuantity(0);
            });

            // A step of -1 or +1. In per-line pricing mode it is multiplied by the product's
            // increment step.
            r.Register("DecrementQuantity", () => ChangeQuantity(-1));
            r.Register("IncrementQuantity", () => ChangeQuantity(1));

            r.Register("ChangePhotoAlbumCover", ChangePhotoAlbumCover);
            r.Register("ChangePhotoAlbumBackground", ChangePhotoAlbumBackground);
            r.Register("ChangePhotoBookTitle", ChangePhotoBookTitle);
            r.Register("ChangeProductBackground", ChangeProductBackground);
            r.Register("ChangeProductCoverBackground", ChangeProductCoverBackground);
            r.Register("EditPhoto", EditPhoto);
            r.Register("SortPhotos", SortPhotos);
            r.Register("ChangePhoto", ChangePhoto);
            r.Register("ArchivePassportPhotosOnUsb", ArchivePassportPhotosOnUsb);
            r.Register("SendPassportPhotosViaEmail", SendPassportPhotosViaEmail);
            r.Register("ANTS", ANTS);
            r.Register("UKePassport", UKePassport);
            r.Register("ChangePaperType", ChangePaperType);
            r.Register("ChangeProductFrame", ChangeProductFrame);
            r.Register("ChangeProductSize", ChangeProductSize);
            r.Register("ChangeProductColor", ChangeProductColor);
            r.Register("ChangeProductCover", ChangeProductCover);
            r.Register("ChangeEasyPrintProductPaper", ChangeEasyPrintProductPaper);
            r.Register("ChangeEasyPrintProductGraphics", ChangeEasyPrintProductGraphics);
            r.Register("ChangeEasyPrintProductSize", ChangeEasyPrintProductSize);
            r.Register("ChangeEasyPrintProductColor", ChangeEasyPrintProductColor);
            r.Register("ChangeMultiPageGadgetProductTheme", ChangeMultiPageGadgetProductTheme);
            r.Register("RecreateOrderChangingPhotos", RecreateOrderChangingPhotos);
            r.Register("SwitchToEditor", SwitchToEditor);
            r.Register("RotatePhoto", RotatePhoto);
            r.Register("SaveForLater", SaveForLater);
            r.Register("ChangePassportPhotoDocument", ChangePassportPhotoDocument);
        }

        /// <summary>
        /// Toggles the order's ANTS flag. Turning it off happens at once. Turning it on needs the
        /// priced confirmation dialog and, when there are several pages, a one-image notice first.
        /// </summary>
        void ANTS()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator == null)
            {
                return;
            }
            
            var s = Settings.GetSettings(viewNavigator.ViewState.UnitOfWork);
            var price = s.ANTSPrice;
            // Uses the default of 4 photos in the confirmation text.
            var text = GetANTSConfirmationMessage("S_Views_EditViewPages_ANTS_Confirmation");
            var control = new ArchivePassportPhotosOnUsbConfirmationControl(text,
                "S_Views_EditViewPages_ANTS_Responsabilities", price);

            var initializePhotos = new Action(() =>
            {
                // Enabling ANTS clears UKePassport, so at most one of the two is on after this
                // action runs.
                var newANTS = !viewNavigator.ViewState.Order.ANTS;
                viewNavigator.ViewState.Order.ANTS = newANTS;
                if (newANTS)
                {
                    viewNavigator.ViewState.Order.UKePassport = false;
                }
                // Page quantities are reset first, and then order lines and pages are rebuilt
                // before the current step.
                UpdateCurrentPhotoForAlviVik();
                RecreatePages();
            });

            // Already on: the toggle turns it off without asking.
            if (viewNavigator.ViewState.Order.ANTS)
            {
                initializePhotos();
                return;
            }
            
            ViewUtils.OpenDialog(this, "", control,
                () =>
                {
                    // Checked again inside the callback, so acceptance is ignored if ANTS became
                    // set while the dialog was open.
                    if (!viewNavigator.ViewState.Order.ANTS)
                    {
                        if (orderLine.Pages.Count > 1)
                        {
                            ViewUtils.ShowMessage(this, "S_Views_EditViewPages_ANTS_OneImage", MessageBoxButton.OK, res => initializePhotos());
                        }
                        else
                            initializePhotos();
                    };
                });
        }

        /// <summary>
        /// Toggles USB archiving between the PassportPhotos and NoArchive archive types, keeping
        /// the order line's flag in step.
        /// </summary>
        void ArchivePassportPhotosOnUsb()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                // Already archiving: switch it off and refresh the buttons without a dialog.
                if (viewNavigator.ViewState.ArchiveType == (int)ArchiveTypeNativeEnum.PassportPhotos)
                {
                    viewNavigator.ViewState.ArchiveType = (int)ArchiveTypeNativeEnum.NoArchive;
                    orderLine.ArchivePassportPhotosOnUsb = false;
                    UpdateOptionButtons();
                    return;
                }

                // Archiving is cleared before the dialog opens, so it stays off unless the user
                // accepts.
                viewNavigator.ViewState.ArchiveType = (int)ArchiveTypeNativeEnum.NoArchive;
                orderLine.ArchivePassportPhotosOnUsb = false;

                var s = Settings.GetSettings(viewNavigator.ViewState.UnitOfWork);
                // Bio-capable products use the bio archive price.
                var price = viewNavigator.ViewState.Product.SupportsBio ? s.ArchiveBioPassportPhotosOnUsbPrice : s.ArchivePassportPhotosOnUsbPrice;
                var control = new ArchivePassportPhotosOnUsbConfirmationControl(
                    "S_Views_EditViewPages_ArchivePassportPhotosOnUsb_Confirmation",
                    "S_Views_EditViewPages_ArchivePassportPhotosOnUsb_Responsabilities", price);

                // Both callbacks refresh the buttons; only the first turns archiving on.
                ViewUtils.OpenDialog(this, "", control,
                    () =>
                    {
                        viewNavigator.ViewState.ArchiveType = (int)ArchiveTypeNativeEnum.PassportPhotos;
                        orderLine.ArchivePassportPhotosOnUsb = true;
                        UpdateOptionButtons();
                    },
                    () => UpdateOptionButtons());

            }
        }

        /// <summary>
        /// Each Change handler of this kind does nothing without a navigator. Otherwise it starts a
        /// task that opens a selection step, rebuilds what the choice affects, and ends with a new
        /// PreviewCompositionViewStep, so the flow returns to a fresh preview.
        /// </summary>
        void ChangeEasyPrintProductColor()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                viewNavigator.StartTask(
                    new SimpleViewTask(new SelectEasyPrintProductColorViewStep(), new PreparePagesViewStep(),
                        new PreviewCompositionViewStep()));
            }
        }

        void ChangeEasyPrintProductGraphics()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                // Changing graphics also reapplies the product crop size to the photos before the
                // pages are prepared.
                viewNavigator.StartTask(new SimpleViewTask(new SelectEasyPrintProductGraphicsViewStep(),
                    new ApplyEasyPrintProductCropSizeOnPhotosViewStep(false),
                    new PreparePagesViewStep(), new PreviewCompositionViewStep()));
            }
        }

        void ChangeEasyPrintProductPaper()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                viewNavigator.StartTask(
                    new SimpleViewTask(new SelectEasyPrintProductPaperViewStep(), new PreparePagesViewStep(),
                        new PreviewCompositionViewStep()));
            }
        }

        void ChangeEasyPrintProductSize()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                viewNavigator.StartTask(new SimpleViewTask(new SelectEasyPrintProductSizeViewStep(),
                    new PreparePagesViewStep(), new PreviewCompositionViewStep()));
            }
        }

        void ChangeMultiPageGadgetProductTheme()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                // A theme change reapplies the theme frame and recreates the order lines before
                // preparing pages.
                viewNavigator.StartTask(new SimpleViewTask(new SelectMultiPageGadgetProductThemeViewStep(),
                    new ApplyMultiPageGadgetProductThemeFrameViewStep(false), new CreateOrderLinesViewStep(false),
                    new PreparePagesViewStep(), new PreviewCompositionViewStep()));
            }
        }

        /// <summary>
        /// Cycles to the next paper type of the product and applies it to the selected photos and
        /// the order line. For types [A, B, C], B moves to C, and C wraps to A. A type not in the
        /// list gives IndexOf -1, so it moves to A.
        /// </summary>
        void ChangePaperType()
        {
            var paperTypes = orderLine.Product.GetPaperTypes().ToList();
            var index = paperTypes.IndexOf(orderLine.PaperType);
            index ++;
            if (index >= paperTypes.Count)
                index = 0;

            var items =
                ViewNavigator.ViewState.PhotoLoader.Items.FilterByType<PhotoItem>()
                    .Where(x => x.Selected)
                    .ToList();
            // Only selected photo items get the new paper type.
            items.ForEach(x => x.PaperType = paperTypes[index]);
            orderLine.PaperType = paperTypes[index];

            UpdateOptionButtons();
        }

        /// <summary>
        /// Lets the user pick another passport document for the current country. Acceptance
        /// replaces the international passport parameters and reruns the bio and page steps.
        /// </summary>
        void ChangePassportPhotoDocument()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                // These reads assume the international passport parameters are set; unlike
                // OnLoaded, this method does not test them for null.
                var country = viewNavigator.ViewState.InternationalPassportPhotosParams.GetProperty<String>("Country",
                    String.Empty);
                var document = viewNavigator.ViewState.InternationalPassportPhotosParams.GetProperty<String>("Document",
                    String.Empty);
                var view = new SelectPassportPhotoDocumentProcessView(country, document);

                ViewUtils.OpenDialog(this, String.Empty, view,
                    () =>
                    {
                        var doc = view.DocumentComboBox.SelectedItem as PassportPhotoDocument;

                        viewNavigator.ViewState.InternationalPassportPhotosParams = doc.Props;

                        viewNavigator.StartTask(new SimpleViewTask(new SetProductToSelectedPhotosViewStep(),
                            new PrepareBioViewStep(), new BioResultViewStep(), new CreateOrderLinesViewStep(false),
                            new PreparePagesViewStep(), new PreviewCompositionViewStep()));
                    });
            }
        }

        void ChangePhoto()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                // Re-selecting photos reruns the full chain: product assignment, crop size, theme
                // frame, bio preparation and result, order lines and pages.
                viewNavigator.StartTask(new SimpleViewTask(new SelectPhotosViewStep(PhotoPreviewMode.Selected),
                    new SetProductToSelectedPhotosViewStep(),
                    new ApplyEasyPrintProductCropSizeOnPhotosViewStep(false),
                    new ApplyMultiPageGadgetProductThemeFrameViewStep(false), new PrepareBioViewStep(),
                    new BioResultViewStep(), new CreateOrderLinesViewStep(false), new PreparePagesViewStep(),
                    new PreviewCompositionViewStep()));
            }
        }

        void ChangePhotoAlbumBackground()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                viewNavigator.StartTask(new SimpleViewTask(new SelectPhotoAlbumBackgroundViewStep(),
                    new PreparePagesViewStep(), new PreviewCompositionViewStep()));
            }
        }

        void ChangePhotoAlbumCover()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                viewNavigator.StartTask(new SimpleViewTask(new SelectPhotoAlbumCoverViewStep(),
                    new PreparePagesViewStep(), new PreviewCompositionViewStep()));
            }
        }

        void ChangePhotoBookTitle()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                viewNavigator.StartTask(new SimpleViewTask(new InsertPhotoBookTitleViewStep(),
                    new PreparePagesViewStep(), new PreviewCompositionViewStep()));
            }
        }

        void ChangeProductBackground()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                viewNavigator.StartTask(new SimpleViewTask(new SelectBackgroundViewStep(), new PreparePagesViewStep(),
                    new PreviewCompositionViewStep()));
            }
        }

        void ChangeProductColor()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                // Colour, cover and size changes go straight back to the preview with no
                // PreparePagesViewStep.
                viewNavigator.StartTask(new SimpleViewTask(new SelectProductColorViewStep(),
                    new PreviewCompositionViewStep()));
            }
        }

        void ChangeProductCover()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                viewNavigator.StartTask(new SimpleViewTask(new SelectProductCoverViewStep(),
                    new PreviewCompositionViewStep()));
            }
        }

        void ChangeProductCoverBackground()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                viewNavigator.StartTask(new SimpleViewTask(new SelectCoverBackgroundViewStep(),
                    new PreparePagesViewStep(), new PreviewCompositionViewStep()));
            }
        }

        void ChangeProductFrame()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                // A frame change reassigns the product to the selected photos and lets them be
                // edited before the order lines are rebuilt.
                viewNavigator.StartTask(new SimpleViewTask(new SelectProductFrameViewStep(),
                    new SetProductToSelectedPhotosViewStep(),
                    new EditCompositionPhotosViewStep(), new CreateOrderLinesViewStep(false),
                    new PreparePagesViewStep(), new PreviewCompositionViewStep()));
            }
        }

        void ChangeProductSize()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                viewNavigator.StartTask(new SimpleViewTask(new SelectProductSizeViewStep(),
                    new PreviewCompositionViewStep()));
            }
        }

        /// <summary>
        /// Two modes. Per-line priced products change the line's quantity and copy it to every
        /// page. Other products change only the page currently shown. The result is always pushed
        /// to Quantity and the price.
        /// </summary>
        void ChangeQuantity(int diff)
        {
            var product = orderLine.Product;

            if (orderLine.Product.SupportsPricesPerOrderLine)
            {
                var minimumQuantity = product.MinimumQuantity;
                var quantityIncrementationStep = product.QuantityIncrementationStep;

                // On these IXVONO products the minimum and the step both equal prints per sheet, so
                // quantities stay whole sheets.
                if (DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct && product.SupportsAutoMinQuantityAndIncrement)
                {
                    // For example, 4 prints per sheet gives a minimum of 4 and a step of 4, so
                    // quantity 8 with +1 becomes 12.
                    minimumQuantity = product.DefaultOutputProfileChannel.PrintsPerSheet;
                    quantityIncrementationStep = minimumQuantity;
                }

                // Starts from at least the minimum. For example, minimum 10, step 5 and quantity
                // 10: +1 gives 15, and -1 gives 5, which is below 10, so nothing changes.
                var newQuantity = Math.Max(minimumQuantity, orderLine.Quantity) + diff * quantityIncrementationStep;
                if (newQuantity >= minimumQuantity)
                {
                    orderLine.Quantity = newQuantity;

                    // Every page carries the same quantity as the line.
                    foreach (var page in orderLine.Pages)
                    {
                        page.Quantity = newQuantity;
                    }

                    Quantity = orderLine.Quantity;
                }
            }
            else if (previewCompositionControl != null)
            {
                var orderPage = previewCompositionControl.GetCurrentOrderPage();

                if (orderPage != null)
                {
                    // Page quantities never go below 0. For example, 0 with -1 stays 0.
                    orderPage.Quantity = Math.Max(orderPage.Quantity + diff, 0);
                    Quantity = orderPage.Quantity;
                }
            }
            else
            {
                // Before a preview control exists, the line's quantity is shown as it is.
                Quantity = orderLine.Quantity;
            }
            // This also refreshes the option buttons, which in turn update the AlviVik price.
            UpdateOptionButtons();
            // The order view's price and this view's AlviVik price label are both updated.
            WindowsUtils.FindAncestor<IOrderView>(this).UpdatePrice();
            UpdatePrice();
        }

        void EditPhoto()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                // On IxvonoQuickLab the editing steps are placed before the current step, so the task
                // returns to this preview without adding a new preview step.
                if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
                {
                    viewNavigator.StartTask(
                        new SimpleViewTask(ViewStepPosition.BeforeCurrent,
                            new EditCompositionPhotosViewStep(null, true),
                            new PrepareBioViewStep(),
                            new BioResultViewStep(),
                            new CreateOrderLinesViewStep(false),
                            new PreparePagesViewStep()
                        ));
                    return;
                }

                // Elsewhere the editing steps are followed by a new preview step.
                viewNavigator.StartTask(
                    new SimpleViewTask(new EditCompositionPhotosViewStep(), new PrepareBioViewStep(),
                        new BioResultViewStep(),
                        new CreateOrderLinesViewStep(false),
                        new PreparePagesViewStep(),
                        new PreviewCompositionViewStep()));
            }
        }

        /// <summary>
        /// Localizes a confirmation message and puts the number of photos in place of the " 4 " in
        /// the text. For example, 2 turns "… 4 …" into "… 2 …". The default of 4 leaves the text as
        /// it is. Only a 4 with a space on each side is replaced.
        /// </summary>
        string GetANTSConfirmationMessage(string id, int numberOfPassportPhotos = 4)
        {
            var text = LocManager.GetString(id);
            text = text.Replace(" 4 ", " " + numberOfPassportPhotos + " ");

            var product = orderLine.Product as IPassportPhotoProduct;
            // Passport products that include a portrait get an extra localized sentence appended.
            if (product != null && product.IncludesPortrait)
            {
                text += " " + LocManager.GetString("S_Views_EditViewPages_NoPortrait");
            }

            return text;
        }

        /// <summary>
        /// Returns "country - document" from the passport photo file when the line has
        /// international parameters and a matching pair is found. Returns the product's size name
        /// for other passport products, and null otherwise.
        /// </summary>
        string GetCustomViewTitle(OrderLine orderLine)
        {
            if (orderLine.InternationalPassportPhotosParams.HasContent())
            {
                var pair = DomainHelper.GetInternationalPassportPhotoPair(orderLine.InternationalPassportPhotosParams,
                    DiLandApp.Core.FileSystemEntries.PassportPhotosFile.FullName);
                // When parameters exist but no pair matches, the result is null, and the passport
                // size title is not used.
                if (pair != null)
                {
                    return pair.Country.DisplayName + " - " + pair.Document.DisplayName;
                }
            }
            else if (orderLine.Product.IsPassportPhoto)
            {
                return orderLine.Product.NameInCentimetersOrInches;
            }
            return null;
        }

        /// <summary>
        /// Picks the preview control type. Book modes get the book control. The gift control is
        /// used only when the GiftPosition feature is on and every page has gift position data.
        /// Anything else gets the gadget control.
        /// </summary>
        PreviewCompositionControl GetViewPagesControl(OrderLine orderLine, TemplateCompositionModeStep step)
        {
            var mode = orderLine.Product.GetTemplateCompositionMode(step);

            if (mode is BookPagesView)
            {
                return new BookPreviewCompositionControl(orderLine);
            }

            var acceptGiftTemplateView = false;
            if (DiLandApp.Core.Features.GiftPosition)
            {
                acceptGiftTemplateView = true;
                // With zero pages the loop never runs, so the gift control is chosen whenever the
                // feature is on.
                for (var i = 0; i < orderLine.Pages.Count; i++)
                {
                    var giftPositionData = orderLine.Product.GetGiftPositionData(orderLine, i);
                    if (giftPositionData == null)
                    {
                        acceptGiftTemplateView = false;
                        break;
                    }
                }
            }

            if (acceptGiftTemplateView)
            {
                gridContainer.Background = null;
                return new GiftPreviewCompositionControl(orderLine);
            }

            return new GadgetPreviewCompositionControl(orderLine);
        }

        /// <summary>
        /// Returns whether a toggle option is on. For commands that are not toggles it returns
        /// null, so UpdateOptionButtons leaves those buttons' colours alone.
        /// </summary>
        bool? IsOptionEnabled(String command, OrderViewState state)
        {
            switch (command)
            {
                case "ArchivePassportPhotosOnUsb":
                    return state.ArchiveType == (int)ArchiveTypeNativeEnum.PassportPhotos;
                case "ANTS":
                    return state.Order.ANTS;
                case "UKePassport":
                    return state.Order.UKePassport;
                case "SendPassportPhotosViaEmail":
                    return state.Order.SendPassportPhotosViaEmail;
            }
            return null;
        }

        void previewCompositionControl_CurrentPageTextChanged(object sender, EventArgs e)
        {
            CurrentPageText = previewCompositionControl.CurrentPageText;
        }

        void RecreateOrderChangingPhotos()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                viewNavigator.StartTask(new SimpleViewTask(new SelectPhotosViewStep(PhotoPreviewMode.Selected),
                    new SetProductToSelectedPhotosViewStep(),
                    new EditCompositionPhotosViewStep(),
                    new AutoSortPhotosViewStep(),
                    new SortPhotosViewStep(),
                    new CreateOrderLinesViewStep(false),
                    new PreparePagesViewStep(),
                    new PreviewCompositionViewStep()));
            }
        }

        /// <summary>
        /// Inserts order line creation and page preparation before the current step, so the flow
        /// rebuilds pages and then returns here. It assumes a navigator is found.
        /// </summary>
        void RecreatePages()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            viewNavigator.StartTask(
                new SimpleViewTask(ViewStepPosition.BeforeCurrent,
                    new CreateOrderLinesViewStep(false),
                    new PreparePagesViewStep()));
        }

        /// <summary>
        /// Creates a fresh preview control from the view state's current order line and puts it
        /// into the container. It runs on every load and after each rotation.
        /// </summary>
        void ResetView()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                var orderLine = viewNavigator.ViewState.GetCurrentOrderLine();

                var photos = viewNavigator.ViewState.PhotoLoader.Items.FilterByType<PhotoItem>();
                // The photo loader is asked to optimize all photo items before the preview is
                // built.
                viewNavigator.ViewState.PhotoLoader.OptimizeItems(photos.ToArray());

                previewCompositionControl = GetViewPagesControl(orderLine,
                    TemplateCompositionModeStep.Preview);

                // The event handler is attached to each new control. The previous control is
                // detached only by being replaced as the container's Child.
                previewCompositionControl.CurrentPageTextChanged +=
                    new EventHandler(previewCompositionControl_CurrentPageTextChanged);

                previewCompositionContainer.Child = previewCompositionControl;

                // When the new control finishes loading, ChangeQuantity(0) shows the current
                // page's quantity and the price.
                previewCompositionControl.Loaded += (sender, e) => ChangeQuantity(0);
            }
        }

        /// <summary>
        /// Rotates only the first selected photo, by 90 degrees, and resets its crop. ResetView
        /// then rebuilds the preview to show the rotated photo.
        /// </summary>
        void RotatePhoto()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                var photo = viewNavigator.ViewState.PhotoLoader.GetSelectedItems().FirstOrDefault();

                if (photo != null)
                {
                    photo.Rotate(90);
                    photo.ResetCrop();
                    ResetView();
                }
            }
        }

        /// <summary>
        /// Marks the order to be saved rather than processed. It clears the phone and room number,
        /// turns off processing at the end, and asks for a project name when the end user name is
        /// empty. These changes stay even if the name dialog is not accepted. It assumes a
        /// navigator is found.
        /// </summary>
        void SaveForLater()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            var requireName = false;

            viewNavigator.ViewState.Order.EndUserPhone = string.Empty;
            viewNavigator.ViewState.Order.EndUserRoomNumber = string.Empty;
            viewNavigator.ViewState.ProcessOrderAtEnd = false;
            viewNavigator.ViewState.IsSavingForLater = true;

            if (string.IsNullOrEmpty(viewNavigator.ViewState.Order.EndUserName))
            {
                requireName = true;
            }

            if (requireName)
            {
                var control = new InputControl(String.Empty, false);

                ViewUtils.OpenDialog(this, "S_Views_OrderSummary_ProjectName", control, () =>
                {
                    // The typed text becomes the end user name, and the flow then moves on.
                    viewNavigator.ViewState.Order.EndUserName = control.TypedText;
                    viewNavigator.ActivateNextView();
                });
            }
            else
            {
                viewNavigator.ActivateNextView();
            }
        }

        /// <summary>
        /// Toggles e-mail delivery of passport photos with the same confirm-then-enable pattern as
        /// ANTS. Unlike ANTS and UKePassport, it clears neither of the other two flags.
        /// </summary>
        void SendPassportPhotosViaEmail()
        {
            // Outside the IXVONO print tool family, e-mail delivery needs an updates expiration date
            // that has not passed.
            if (!DomainGlobal.IsIxvonoPrintToolFamilyProduct)
            {
                if (DiLandApp.Core.Features.UpdatesExpirationDate < DateTime.Today)
                {
                    ViewUtils.ShowMessage(this, "S_Messages_ActiveUpdatesExpirationDateIsRequired", MessageBoxButton.OK, null);
                    return;
                }
            }

            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (viewNavigator == null)
            {
                return;
            }

            var s = Settings.GetSettings(viewNavigator.ViewState.UnitOfWork);
            // Bio-capable products use the bio e-mail price.
            var price = viewNavigator.ViewState.Product.SupportsBio ? s.SendBioPassportPhotosViaEmailPrice : s.SendPassportPhotosViaEmailPrice;
            var text = GetANTSConfirmationMessage("S_Views_EditViewPages_SendPassportPhotosViaEmail_Confirmation");
            var control = new ArchivePassportPhotosOnUsbConfirmationControl(text,
                "S_Views_EditViewPages_SendPassportPhotosViaEmail_Responsabilities", price);

            var initializePhotos = new Action(() =>
            {
                viewNavigator.ViewState.Order.SendPassportPhotosViaEmail = !viewNavigator.ViewState.Order.SendPassportPhotosViaEmail;
                UpdateCurrentPhotoForAlviVik();
                RecreatePages();
            });

            // Already on: it is turned off without asking.
            if (viewNavigator.ViewState.Order.SendPassportPhotosViaEmail)
            {
                initializePhotos();
                return;
            }

            ViewUtils.OpenDialog(this, "", control,
                () =>
                {
                    if (!viewNavigator.ViewState.Order.SendPassportPhotosViaEmail)
                    {
                        if (orderLine.Pages.Count > 1)
                        {
                            ViewUtils.ShowMessage(this, "S_Views_EditViewPages_ANTS_OneImage", MessageBoxButton.OK, res => initializePhotos());
                        }
                        else
                            initializePhotos();
                    };
                });

        }

        void SortPhotos()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator != null)
            {
                viewNavigator.StartTask(new SimpleViewTask(new AutoSortPhotosViewStep(), new SortPhotosViewStep(), new ApplyEasyPrintProductCropSizeOnPhotosViewStep(false),new CreateOrderLinesViewStep(false),new PreparePagesViewStep(), new PreviewCompositionViewStep()));
            }
        }

        /// <summary>
        /// Marks the composition as customized, so a later Cancel asks first. It then stores the
        /// page now shown so the editor can open on it, and inserts the editor step before the
        /// current one.
        /// </summary>
        void SwitchToEditor()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (viewNavigator != null)
            {
                viewNavigator.ViewState.FlexyCompositionWasCustomizedByUser = true;
                viewNavigator.ViewState.CurrentFlexyPage = previewCompositionControl.GetCurrentFlexyPage();
                viewNavigator.StartTask(
                    new SimpleViewTask(ViewStepPosition.BeforeCurrent, new FlexyCompositionEditorViewStep()));
            }
        }

        /// <summary>
        /// Toggles UKePassport like ANTS, with its own price. Enabling it clears ANTS.
        /// </summary>
        void UKePassport()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (viewNavigator == null)
            {
                return;
            }

            var s = Settings.GetSettings(viewNavigator.ViewState.UnitOfWork);
            var price = s.UKePassportPrice;

            // The message mentions 4 images unless the configured template name contains "_2P" in
            // any case. For example, "uk_2p" becomes "UK_2P", which gives 2.
            var imagesNumber = 4;

            var template = DiLandApp.Core.Settings.UKePassportTemplate.OrDefault("").ToUpperInvariant();

            if (template.Contains("_2P"))
            {
                imagesNumber = 2;
            }

            var text = GetANTSConfirmationMessage("S_Views_EditViewPages_ANTS_Confirmation", imagesNumber);
            var control = new ArchivePassportPhotosOnUsbConfirmationControl(text,
                "S_Views_EditViewPages_ANTS_Responsabilities", price);

            var initializePhotos = new Action(() =>
            {
                var newUK = !viewNavigator.ViewState.Order.UKePassport;
                viewNavigator.ViewState.Order.UKePassport = newUK;
                if (newUK)
                {
                    viewNavigator.ViewState.Order.ANTS = false;
                }
                UpdateCurrentPhotoForAlviVik();
                RecreatePages();
            });

            if (viewNavigator.ViewState.Order.UKePassport)
            {
                initializePhotos();
                return;
            }


            ViewUtils.OpenDialog(this, "", control,
                () =>
                {
                    if (!viewNavigator.ViewState.Order.UKePassport)
                    {
                        if (orderLine.Pages.Count > 1)
                        {
                            ViewUtils.ShowMessage(this, "S_Views_EditViewPages_ANTS_OneImage", MessageBoxButton.OK, res => initializePhotos());
                        }
                        else
                            initializePhotos();
                    };
                });
        }

        /// <summary>
        /// Sets page quantities for the passport modes. With neither online passport nor e-mail on,
        /// every page is ordered once and the stored image id is cleared. Otherwise only the pages
        /// sharing the current page's image id get quantity 1.
        /// </summary>
        void UpdateCurrentPhotoForAlviVik()
        {
            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            var state = viewNavigator.ViewState;

            if (!state.Order.OnlinePassport && !state.Order.SendPassportPhotosViaEmail)
            {
                state.Order.AlviVikOneImageFlexyImageRefId = string.Empty;

                foreach (var page in orderLine.Pages.ToList())
                {
                    page.Quantity = 1;
                }
            }
            else
            {
                // It returns early with no notification when no current page exists, leaving
                // quantities unchanged.
                var currentPage = previewCompositionControl.GetCurrentOrderPage();

                if (currentPage == null)
                    return;

                state.Order.AlviVikOneImageFlexyImageRefId = currentPage.OneImageFlexyImageRefId;

                // For example, pages with ids A, B, C and current page B end with quantities 0, 1,
                // 0. Pages that share an id all get 1.
                foreach (var page in orderLine.Pages.ToList())
                {
                    page.Quantity = 0;
                    if (page.OneImageFlexyImageRefId == currentPage.OneImageFlexyImageRefId)
                    {
                        page.Quantity = 1;
                    }
                }
            }

            OnPropertyChanged("SupportsQuantity");
        }

        /// <summary>
        /// Refreshes the labels and colours of the buttons in the panel in use, then updates the
        /// price. With no horizontal commands panel it returns before reaching the price update.
        /// </summary>
        void UpdateOptionButtons()
        {
            if (commandsPanel == null)
            {
                return;
            }

            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);
            if (viewNavigator != null)
            {
                // Only buttons that have a command parameter are considered; spacer borders and
                // other children are skipped.
                var buttons =
                    commandsPanelToUse.Children.OfType<Button>().Where(x => x.CommandParameter != null).ToList();

                foreach (var button in buttons)
                {
                    if (button != null)
                    {
                        switch (button.CommandParameter.ToString())
                        {
                            case "ChangePaperType":
                                // The paper type button shows the current paper type's localized
                                // name in lower case.
                                button.Content = LocManager.GetString(orderLine.PaperType.GetStringValue()).ToLower();
                                break;
                            default:

                                var backgroundActive = IsOptionEnabled(button.CommandParameter.ToString(),
                                    viewNavigator.ViewState);
                                if (backgroundActive.HasValue)
                                {
                                    if (backgroundActive.Value)
                                    {
                                        // An enabled toggle is shown green with white text; a
                                        // disabled one gets the selection colours.
                                        button.Background = Brushes.Green;
                                        button.Foreground = Brushes.White;
                                    }
                                    else
                                    {
                                        button.Background =
                                            new SolidColorBrush((Color) FindResource("ViewSelectionColor"));
                                        button.Foreground =
                                            new SolidColorBrush((Color) FindResource("ViewSelectionContrastColor"));
                                    }
                                }
                                break;
                        }
                    }

                }
            }

            // Runs even when no navigator is found, although UpdatePrice then returns early
            // itself.
            UpdatePrice();
        }

        void UpdatePrice()
        {
            // The price label exists only in AlviVik mode.
            if (!DiLandApp.Core.SystemSettings.IsAlviVik)
                return;

            var viewNavigator = NavigationUtils.GetViewNavigator<OrderViewState>(this);

            if (viewNavigator == null)
                return;

            // The price is the whole order summary's price, not only this line's.
            var price =
                OrderSummaryHelper.GetOrderSummary(viewNavigator.ViewState, false).Price;

            // Formatted as currency in the current culture. priceTextBlock is used without a null
            // check, so AlviVik templates must supply it.
            priceTextBlock.Text = price.ToString("C");

            // A price of zero or less hides the label.
            priceTextBlock.Visibility = price > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        #region Private fields

        Panel changePassportPhotoDocumentContainer;
        Panel commandsPanel;
        /// <summary>
        /// The panel that receives new buttons: the horizontal panel, or in AlviVik mode the
        /// vertical one when the template has it. It is set in OnApplyTemplate before OnLoaded uses
        /// it.
        /// </summary>
        Panel commandsPanelToUse;
        /// <summary>
        /// Set once the AlviVik printer warning has been accepted, so Confirm does not ask again.
        /// </summary>
        bool confirmed;
        Grid gridContainer;
        Panel lanrenexCommandsPanel;

        /// <summary>
        /// Set in OnLoaded from the navigator's view state and read by most handlers. ResetView
        /// uses its own local copy instead.
        /// </summary>
        OrderLine orderLine;
        Decorator previewCompositionContainer;

        /// <summary>
        /// Replaced on every ResetView; null until the first one has run.
        /// </summary>
        PreviewCompositionControl previewCompositionControl;
        TextBlock priceTextBlock;
        Button printButton;
        Panel verticalCommandsPanel;
        /// <summary>
        /// Prevents the composition action buttons from being added again when OnLoaded runs more
        /// than once.
        /// </summary>
        bool actionsAdded;

        #endregion
    }
}
