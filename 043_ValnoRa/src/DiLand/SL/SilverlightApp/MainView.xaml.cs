using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.SL;
using ValnoRa.Base.SL.Compatibility;
using ValnoRa.Base.SL.SilverlightApp.Navigation;
using ValnoRa.Base.Utils;
using ValnoRa.ZenmeNix.Flexy;
using ValnoRa.DiLand.SL.SilverlightApp.Controls;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation;
using ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
	/// <summary>
	/// Classe che definisce la vista di tipo shell della applicazione.
	/// </summary>
	public partial class MainView : UserControl, IAdornerOwner, IPopupOwner, IMessageDisplayer
	{
		private const Double BackgroundOpacity = 0.25;

		private readonly DispatcherTimer opacityTimer;

		private Boolean acceptClicks;

		private UIElement controlToHide;

		private Boolean isPopupOpened;

		private Action<Object> onClosed;

		private Action onMessageClosed;

		private FrameworkElement openedFloatingWindow;

		/// <summary>
		/// Inizializza una nuova istanza della classe
		/// <see cref = "MainView" />.
		/// </summary>
		public MainView()
		{
			// The timer is created before InitializeComponent and is shared by DisplayMessage and
			// OpenPopup, which each set their own Interval. Each Tick hides whatever controlToHide
			// points to.
			this.opacityTimer = new DispatcherTimer();
			this.acceptClicks = true;		
			this.InitializeComponent();

			this.opacityTimer.Tick += delegate {
				                           this.HidePopup(200);
			                           };
			this.opacityTimer.Interval = TimeSpan.FromSeconds(1.0);

			// Stopping the timer on Unloaded keeps Tick from hiding controls of a view that is no
			// longer shown.
			this.Unloaded += delegate {
				                 if (this.opacityTimer != null)
				                 {
					                 this.opacityTimer.Stop();
				                 }
			                 };

			this.Loaded += delegate {
							   DropManager.Register(this);
                             };

			// Handling the right button out of browser suppresses the default Silverlight context
			// menu.
			if (!System.Windows.Interop.BrowserInteropHelper.IsBrowserHosted)
			{
				this.MouseRightButtonDown += delegate(Object ss, MouseButtonEventArgs ee){ee.Handled = true;};
			}
		}

		/// <summary>
		/// Inizializza una nuova istanza della classe
		/// <see cref = "MainView" />.
		/// </summary>
		public MainView(OrderViewTask viewTask, OrderViewState orderViewState = null)
			: this()
		{
			// When no state is passed in, a new OrderViewState is used.
			this.ViewContainer.Child = new DefaultViewHost(viewHost => new ViewNavigator<OrderViewState>(viewHost, viewState: orderViewState ?? new OrderViewState(), mainTask: viewTask));
		}

		/// <summary>
		/// Chiude la dialog correntemente aperta.
		/// </summary>
		public void CloseDialog(Object result = null)
		{
			// This assumes the dialog is the last child added to GG. Anything opened after it,
			// such as a floating window, would be removed instead, and an empty GG throws.
			this.GG.Children.RemoveAt(this.GG.Children.Count - 1);
		}

		/// <summary>
		/// Chiude la finestra mobile correntemente aperta.
		/// </summary>
		public void CloseFloatingWindow()
		{
			if (this.openedFloatingWindow != null)
			{
				this.GG.Children.Remove(this.openedFloatingWindow);
				this.openedFloatingWindow = null;
			}
		}

		/// <summary>
		/// Chiude il popup correntemente aperto.
		/// </summary>
		public void ClosePopup(Object result = null)
		{
			this.opacityTimer.Stop();
			this.acceptClicks = true;
			this.XX.Opacity = 1.0;
			this.PopupContainer.Visibility = Visibility.Collapsed;
			this.PopupContainer.Child = null;
			this.isPopupOpened = false;
			// onClosed fires once, after the popup state has been reset, and is then cleared.
			if (this.onClosed != null)
			{
				this.onClosed(result);
				this.onClosed = null;
			}
		}

		/// <summary>
		/// Visualizza il messaggio specificato.
		/// </summary>
		/// <param name="message">Il messaggio di informazione da
		///                 visualizzare.</param>
		/// <param name="messageDuration">Durata di visualizzazione del messaggio.</param>
		/// <param name="onClose">Azione eseguita alla chiusura del messaggio.</param>
		public void DisplayMessage(Object message, TimeSpan messageDuration, Action onClose)
		{
			this.HelpLabel.Visibility = Visibility.Visible;
			this.XX.Opacity = 0.25;
			this.HelpLabel.Opacity = 1.0;
			this.acceptClicks = false;
			this.HelpLabel.Content = new TextBlock
				{
				Text = message.ToString(), 
				TextWrapping = TextWrapping.Wrap, 
				TextAlignment = TextAlignment.Left
				};

			// This lets the timer or HideMessage hide the label once messageDuration elapses.
			this.controlToHide = this.HelpLabel;
			this.opacityTimer.Interval = messageDuration;
			this.opacityTimer.Start();
			this.onMessageClosed = onClose;
		}

		/// <summary>
		/// Visualizzazione di attesa nella esecuzine di funzionalità.
		/// </summary>
		public void DisplayWait()
		{
			this.acceptClicks = false;
			this.WaitBorder.Visibility = Visibility.Visible;
			this.Progress.Visibility = Visibility.Collapsed;

			Dispatcher.InvokeAsync(delegate{});
		}

		/// <summary>
		/// Nasconde il messaggio corrente.
		/// </summary>
		public void HideMessage()
		{
			this.HidePopup(0);
		}

		/// <summary>
		/// Nasconde la visualizzazione dell' attesa.
		/// </summary>
		public void HideWait()
		{
			this.WaitBorder.Visibility = Visibility.Collapsed;
			this.acceptClicks = true;

			Dispatcher.InvokeAsync(delegate{});
		}

		/// <summary>
		/// Apre la dialog specificata.
		/// </summary>
		/// <param name="title"> Il titolo della dialog. </param>
		/// <param name="helpMessage"> Un messaggio di aiuto per l' utente. </param>
		/// <param name="content"> Il contenuto della dialog.</param>
		/// <param name="onConfirm"> Azione da eseguire alla conferma dell' operazione
		/// corrente.</param>
		/// <param name="onCancel">  Azione da eseguire alla cancellazione dell'
		/// operazione corrente.</param>
		/// <param name="timeout"> Timeout per la chiusura della dialog.</param>
		public void OpenDialog(String title, String helpMessage, FrameworkElement content, Action onConfirm = null, Action onCancel = null, Nullable<TimeSpan> timeout = null)
		{
			DialogControl control = new DialogControl(title, helpMessage, content, onConfirm, onCancel)
				{
					HorizontalAlignment = HorizontalAlignment.Stretch, 
					VerticalAlignment = VerticalAlignment.Stretch
				};

			foreach (var c in WindowsUtils.GetVisualChildren<FlexyCompositionEditorView>(this))
			{
				
			}
			
			this.GG.Children.Add(control);
		}

		/// <summary>
		/// Apre una finestra flottante relativa al controllo specificato.
		/// </summary>
		/// <param name="title"> Il titolo della dialog.</param>
		/// <param name="element"> Il contenuto dellaa finestra flottante.</param>
		/// <param name="control">  Il controllo al quale associare la finestra mobile.</param>
		/// <param name="showClose">
		/// <see langword = "true" /> per abilitare un pulsante per la chiusura della
		/// finestra aperta.
		/// <see langword = "false" /> altrimenti.
		/// </param>
		/// <param name="timeout"> Timeout per la chiusura della finstra mobile.</param>
		public void OpenFloatingWindow(String title, FrameworkElement element, FrameworkElement control, Boolean showClose = false, Nullable<TimeSpan> timeout = null)
		{
			// Only one floating window exists at a time.
			this.CloseFloatingWindow();

			Point p = control.TranslatePoint(new Point(0.0, 0.0), this);

			Grid outerGrid = new Grid() {};
			Grid invisibileButton = new Grid
				{
				};
			invisibileButton.MouseLeftButtonDown += delegate {};

			// The width is twice the distance to the control's center, so the centered window sits
			// over the control, and the height stops 20 pixels above the control. For example, a
			// control at X 100 with width 60 gives width 260 and center 130.
			Grid grid = new Grid
				{
				Width = (p.X + (control.ActualWidth / 2.0)) * 2.0, 
				Height = Math.Max(0.0, p.Y - 20),
					HorizontalAlignment = HorizontalAlignment.Left,
					VerticalAlignment = VerticalAlignment.Top
				};
			FloatingWindowControl floatingWindow = new FloatingWindowControl(title, element)
				{
				HorizontalAlignment = HorizontalAlignment.Center, 
				VerticalAlignment = VerticalAlignment.Bottom
				};
			grid.Children.Add(floatingWindow);
			
			invisibileButton.Children.Add(grid);
			outerGrid.Children.Add(invisibileButton);
			this.GG.Children.Add(outerGrid);
			floatingWindow.Focus();
			// Focus leaving the window removes the whole window.
			floatingWindow.LostFocus += (ss, ee) => {
				if (!floatingWindow.IsKeyboardFocusWithin)
				{
					this.CloseFloatingWindow();
				}
			};

			// The outer grid is stored so that CloseFloatingWindow removes the whole wrapper.
			this.openedFloatingWindow = outerGrid;
		}

		/// <summary>
		/// Apre un popup per l' esecuzione delle funzionalità correnti.
		/// </summary>
		/// <param name="element"> Il contenuto dello popup.</param>
		/// <param name="onClosed"> Azione eseguita alla chiusura del popup.</param>
		/// <param name="timeout"> Timeout per la chiusura dello popup.</param>
		public void OpenPopup(FrameworkElement element, Action<Object> onClosed = null, Nullable<TimeSpan> timeout = null)
		{
			this.XX.Opacity = 0.25;
			this.PopupContainer.Opacity = 1.0;
			this.onClosed = onClosed;
			this.acceptClicks = false;
			this.PopupContainer.Child = element;
			this.PopupContainer.Visibility = Visibility.Visible;
			this.isPopupOpened = true;
			this.controlToHide = this.PopupContainer;
			// Without a timeout, the popup stays open until ClosePopup or HideMessage is called.
			if (timeout.HasValue)
			{
				this.opacityTimer.Interval = timeout.Value;
				this.opacityTimer.Start();
			}
			else
			{
				this.opacityTimer.Stop();
			}
		}

		/// <summary>
		/// Rimuove gli adorners correntemente visualizzati.
		/// </summary>
		public void RemoveAdorners()
		{
			this.AdornerLayer.Children.Clear();
		}

		/// <summary>
		/// Aggiorna il temporizzatore per lo spegnimento della applicazione.
		/// </summary>
		public void RestartOpacityTimer()
		{
			// Only a running timer is restarted. Stop followed by Start begins the full interval
			// again.
			if (this.opacityTimer.IsEnabled)
			{
				this.opacityTimer.Stop();
				this.opacityTimer.Start();
			}
		}

		/// <summary>
		/// Esegue il delegato specificato in retroplano.
		/// </summary>
		/// <param name="action"> The delegate to execute.</param>
		/// <param name="uiAction"> Delegate da eseguire al termine della
		/// operazione corrente, se riuscita.</param>
		public void RunAsyncAction(Action action, Action uiAction = null)
		{
			this.WaitBorder.Visibility = Visibility.Visible;
			this.Progress.Visibility = Visibility.Collapsed;
			this.Progress.Value = 0.0;

			// try to execute the procedure
			var task = System.Threading.Tasks.Task.Factory.StartNew(() => action());

			// when it ends)...
			task.ContinueWith(
				delegate(System.Threading.Tasks.Task parent)
					{
						// ...hide wait
						this.WaitBorder.Visibility = Visibility.Collapsed;

						// ...and show the error the action threw, or execute final ui action
						if (parent.IsFaulted)
						{
							MessageBox.Show(parent.Exception.InnerException.ToString());
						}
						else if (uiAction != null)
						{
							uiAction();
						}
					},

				// get the current SynchronizationContext and use the UI thread
				System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
		}

		/// <summary>
		/// Aggiorno la visualizzazione del processo corrente della applicazione.
		/// </summary>
		/// <param name="value">Valore corrente da visualizzare.</param>
		/// <param name="max">Massimo valore.</param>
		public void WaitUpdateProgress(int value, int max)
		{
			// The update is marshalled to the UI thread so that the background action can report
			// progress.
			this.Dispatcher.InvokeAsync(() => {
				this.Progress.Value = value;
				this.Progress.Maximum = max;
				this.Progress.Visibility = Visibility.Visible;
			});
		}

		/// <summary>
		/// Visualizza gli adorners specificati.
		/// </summary>
		/// <param name="adorners">
		/// La raccolta degli adorners da visualizzare.
		/// </param>
		public void ShowAdorners(IEnumerable<UIElement> adorners)
		{
			// This replaces the current adorners instead of adding to them.
			this.RemoveAdorners();
			foreach (var adorner in adorners) this.AdornerLayer.Children.Add(adorner);
		}

		private void HidePopup(Int32 delayInMilliseconds = 200)
		{
			// If nothing has been shown yet, there is nothing to hide.
			if (this.controlToHide == null)
			{
				return;
			}

			this.opacityTimer.Stop();
			this.XX.Opacity = 1.0;
			this.controlToHide.Opacity = 0.0;
			this.controlToHide.Visibility = Visibility.Collapsed;
			this.acceptClicks = true;
			if (this.controlToHide == this.HelpLabel && this.onMessageClosed != null)
			{
				Action messageClosed = this.onMessageClosed;
				this.onMessageClosed = null;
				messageClosed();
			}
			// An open popup is closed through ClosePopup, so its onClosed receives null.
			if (this.isPopupOpened)
			{
				this.ClosePopup();
			}
		}
	}
}
