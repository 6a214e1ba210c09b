/*
 * Provides extension helpers that let any element inside an order view reach its surroundings.
 * They walk up the element tree to the nearest popup owner, message displayer, view, task owner or
 * command executor, or fetch the view navigator, and forward the call there. Resource keys for
 * titles and messages are translated through the navigator's view state LocManager, so the message
 * and dialog helpers return silently when no navigator is found. Other members switch the window
 * language, guard actions behind passwords, run work off the calling thread behind a wait
 * indicator, and check photo quantities against product rules.
 */
using DevExpress.Xpo;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.Navigation.Popups;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using ValnoRa.Base;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Views;
using ValnoRa.SDSystem.Library;
using DevExpress.Xpo.DB;
using ValnoRa.Base.Logging;

namespace ValnoRa.DiLand.OrderCreation.Navigation
{
    public static class ViewUtils
	{
		private static string lastLanguage;
		
		/// <summary>
		/// Switches the enclosing OrderCreationView to another language, synchronously on the UI
		/// dispatcher. The requested code is mapped through the Languages system property (falling
		/// back to itself) and selected on the view state's LocManager; its resources then replace
		/// the window's merged dictionaries. The mapped code is stored on the state, while the
		/// window remembers the requested code, so asking again for the same code returns at once.
		/// </summary>
		public static void ChangeLanguage(FrameworkElement view, string language, OrderViewState state)
		{
			if (view == null)
			{
				return;
			}
			
			Application.Current.Dispatcher.Invoke(new Action(() =>
			                                                  {
			                                                  	// Makes at most two attempts: a failure is logged,
			                                                  	// followed by a 300 ms pause and one retry. After a
			                                                  	// second failure the method gives up without
			                                                  	// rethrowing.
			                                                  	for (int attempt = 0; attempt < 2; attempt++)
			                                                  	{
			                                                  		try
			                                                  		{
			                                                  			var window = view.FindAncestor<OrderCreationView>();
																		  	if (window != null)
																		  	{
																			  	if (window.LastLoadedLanguage == language)
																					return;
																				
																			  	var newlanguage = DiLandApp.Core.SystemSettings.GetProps().GetProperty("Languages", language, language);																		  		
																			  	var langMan = state.LocManager;
																			  	lastLanguage = newlanguage;
																				langMan.SelectLanguage(newlanguage);
																			  	// Clearing first leaves only the new language's
																			  	// resources, so keys from the previous language
																			  	// cannot linger.
																			  	window.Resources.MergedDictionaries.Clear();
																			  	window.Resources.MergedDictionaries.Add(langMan.GetResources());
																				
																				// On Galvorio every merged string resource is
																				// lowercased in place, after the dictionary is
																				// added.
																				if (DiLandApp.Core.SystemSettings.IsGalvorio)
																					foreach(ResourceDictionary dict in window.Resources.MergedDictionaries)
				                                                            			foreach(DictionaryEntry keyValuePair in dict.Cast<DictionaryEntry>().ToList())
				                                                                			if (keyValuePair.Value is string)
				                                                                    			dict[keyValuePair.Key] = ((string)keyValuePair.Value).ToLowerInvariant();
			                                                  					
				                                                              	Lang.LocManager = langMan;
			                                                  					state.Language = newlanguage;
			                                                  					window.LastLoadedLanguage = language;
																		  	}
			                                                  		}
			                                                  		catch (Exception e)
			                                                  		{
			                                                  			DiLandApp.Core.Logger.Error("Errore in ChangeLanguage", e);
			                                                  			System.Threading.Thread.Sleep(300);
			                                                  			continue;
			                                                  		}
			                                                  		break;
			                                                  	}
			                                                  }));
		}

		public static void ChangeTabTitle(this DependencyObject owner, string title)
		{
			var item = owner.FindAncestor<System.Windows.Controls.TabItem>();
			if (item != null)
				item.Header = title;
		}

		#region Checks

		/// <summary>
		/// Returns true, after showing a not-available message, when the BramerenLab setting is on
		/// and no Ixvono printer is marked as an activation printer. Without the setting, or with
		/// at least one such printer, it returns false.
		/// </summary>
		public static bool CheckForBramerenLabDemo(this DependencyObject owner)
		{
			if (!DiLandApp.Core.SystemSettings.IsBramerenLab)
				return false;
			
			if (IxvonoHelper.GetPrinters(IxvonoPrinterType.All).Count(x => x.IsBramerenLabActivationPrinter) == 0)
			{
				ShowMessage(owner, "S_Texts_NotAvailableInBramerenLabDemoMode", MessageBoxButton.OK, result => {  });
				return true;
			}
			
			return false;
		}

		#endregion

		#region Miscellaneous

		public static void CloseDialog(this DependencyObject owner, object result = null)
		{
			owner.FindAncestor<IPopupOwner>().CloseDialog(result);
		}

		public static void CloseFloatingWindow(this DependencyObject owner)
		{
			owner.FindAncestor<IPopupOwner>().CloseFloatingWindow();
		}
		
		/// <summary>
		/// Unlike CloseDialog and CloseFloatingWindow, this does nothing when no popup owner is
		/// found above the element.
		/// </summary>
		public static void ClosePopup(this DependencyObject owner, object result = null)
		{
			var popupHost = owner.FindAncestor<IPopupOwner>();
			if (popupHost != null)
				popupHost.ClosePopup(result);
		}

		/// <summary>
		/// The message is a resource key translated by the view state's LocManager and shown for
		/// four seconds, against two in DisplayMessage.
		/// </summary>
		public static void DisplayLongMessage(this DependencyObject owner, string message, Action onClose = null)
		{
			var viewNavigator = owner.GetViewNavigator<OrderViewState>();
			if (viewNavigator == null)
				return;

			var lm = viewNavigator.ViewState.LocManager;
			var dm = owner.FindAncestor<IMessageDisplayer>();
			dm.DisplayMessage(lm.GetString(message), TimeSpan.FromSeconds(4), onClose);
		}

	    public static void DisplayMessage(this DependencyObject owner, string message, Action onClose = null)
		{
			var viewNavigator = owner.GetViewNavigator<OrderViewState>();
			if (viewNavigator == null)
				return;

			var lm = viewNavigator.ViewState.LocManager;
			var dm = owner.FindAncestor<IMessageDisplayer>();
			dm.DisplayMessage(lm.GetString(message), TimeSpan.FromSeconds(2), onClose);
		}
		
		/// <summary>
		/// Prefers the nearest executor above the element. Failing that, it takes the first
		/// UserControl among the main window's visual children that implements the interface; with
		/// neither, the command is dropped.
		/// </summary>
		public static void ExecuteParameterizedCommand(this DependencyObject owner, string command, object parameter)
		{
			var executor = owner.FindAncestor<IParameterizedCommandExecutor>();
			if (executor == null)
			{
				var appWindow = Application.Current.MainWindow;
				executor = appWindow.GetVisualChildren<System.Windows.Controls.UserControl>().OfType<IParameterizedCommandExecutor>().FirstOrDefault();
			}
			if (executor != null)
				executor.ExecuteParameterizedCommand(command, parameter);
		}
		
		/// <summary>
		/// A null or empty password runs the action at once, with no dialog. Otherwise, on confirm,
		/// the typed text is compared ordinally ignoring case, so abc matches ABC. A mismatch only
		/// shows a message.
		/// </summary>
		public static void ExecuteProtectedAction(this DependencyObject owner, string password, Action onCorrectPassword)
		{
			if (password.IsNullOrEmpty())
			{
				onCorrectPassword();
				return;
			}
			
			var control = new InputControl(string.Empty, true);
			var onConfirm = new Action(() =>
			                       {
                                       if (control.TypedText.Equals(password, StringComparison.OrdinalIgnoreCase))
			                           	onCorrectPassword();
			                           else
			                           	DisplayMessage(owner, "S_Views_ProcessConfirmation_PasswordIsWrong");
			                       });
			
			OpenDialog(owner, "S_Views_ProcessConfirmation_Password", control, onConfirm);
		}
		
		/// <summary>
		/// Passes the callback the first entry, in collection order, that equals the typed text
		/// ignoring case, so the caller learns which password matched. An empty collection, or no
		/// match, shows the wrong-password message.
		/// </summary>
		public static void ExecuteProtectedActionWithMultiplePasswords(this DependencyObject owner, ICollection<string> passwords, Action<string> onCorrectPassword)
		{
			var control = new InputControl(string.Empty, true);
			var onConfirm = new Action(() =>
			                       {
                                       foreach(var pass in passwords)
                                           if (control.TypedText.Equals(pass, StringComparison.OrdinalIgnoreCase))
					                       {
					                           onCorrectPassword(pass);
					                           return;
					                       }
                                       
			                           DisplayMessage(owner, "S_Views_ProcessConfirmation_PasswordIsWrong");
			                       });
			
			OpenDialog(owner, "S_Views_ProcessConfirmation_Password", control, onConfirm);
		}
		
		public static ViewNavigator<OrderViewState> GetViewNavigator(this DependencyObject owner)
		{
			return owner.GetViewNavigator<OrderViewState>();
		}

		public static OrderViewState GetViewState(this DependencyObject owner)
		{
			// The navigator is used without a null check, so the element must sit under one.
			return owner.GetViewNavigator<OrderViewState>().ViewState;
		}

		public static void HideMessage(this DependencyObject owner)
		{
			var viewNavigator = owner.GetViewNavigator<OrderViewState>();
			if (viewNavigator == null)
				return;

			var dm = owner.FindAncestor<IMessageDisplayer>();
			dm.HideMessage();
		}

		/// <summary>
		/// Clearing the existing bindings before adding the one for New keeps repeated openings
		/// from stacking handlers. The handler re-raises New with the parameter's text, targeted at
		/// the button.
		/// </summary>
		public static void OpenContextMenu(System.Windows.Controls.Button button)
		{
			var menu = button.ContextMenu;
			var command = new CommandBinding(ApplicationCommands.New);
			command.Executed += (sender, e) => { ApplicationCommands.New.Execute(e.Parameter.ToString(), button); };
			menu.CommandBindings.Clear();
			menu.CommandBindings.Add(command);
			menu.PlacementTarget = button;
			menu.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
			menu.IsOpen = true;
		}

		/// <summary>
		/// The title is a resource key, and the help message passed on is empty; the overload below
		/// translates a help key too.
		/// </summary>
		public static void OpenDialog(this DependencyObject owner, string title, FrameworkElement content, Action onConfirm = null, Action onCancel = null, TimeSpan? timeout = default(TimeSpan?))
		{
			var viewNavigator = owner.GetViewNavigator<OrderViewState>();
			if (viewNavigator == null)
				return;
			
			var lm = viewNavigator.ViewState.LocManager;
			var dialogOwner = owner.FindAncestor<IPopupOwner>();
			dialogOwner.OpenDialog(lm.GetString(title), string.Empty, content, onConfirm, onCancel, timeout);
		}

		public static void OpenDialog(this DependencyObject owner, string title, string helpMessage, FrameworkElement content, Action onConfirm = null, Action onCancel = null, TimeSpan? timeout = default(TimeSpan?))
		{
			var viewNavigator = owner.GetViewNavigator<OrderViewState>();
			if (viewNavigator == null)
				return;
			
			var lm = viewNavigator.ViewState.LocManager;
			var dialogOwner = owner.FindAncestor<IPopupOwner>();
			dialogOwner.OpenDialog(lm.GetString(title), lm.GetString(helpMessage), content, onConfirm, onCancel, timeout);
		}

		/// <summary>
		/// The title is passed on untranslated, unlike in OpenDialog.
		/// </summary>
		public static void OpenFloatingWindow(this DependencyObject owner, string title, FrameworkElement element, FrameworkElement control, bool showClose = false, TimeSpan? timeout = default(TimeSpan?))
		{
			var popupOwner = owner.FindAncestor<IPopupOwner>();
			popupOwner.OpenFloatingWindow(title, element, control, showClose, timeout);
		}
		
		public static void OpenPopup(this DependencyObject owner, FrameworkElement popup, Action<object> onClosed, TimeSpan? timeout = default(TimeSpan?))
		{
			owner.FindAncestor<IPopupOwner>().OpenPopup(popup, onClosed, timeout);
		}

		/// <summary>
		/// Shows the wait indicator, runs the action on a thread-pool thread after a 150 ms pause,
		/// and blocks the caller until the action ends. Exceptions are logged, not rethrown.
		/// Because the caller waits in WaitOne, the action must not wait on that thread, for
		/// example through a synchronous Dispatcher.Invoke when the caller is the UI thread.
		/// </summary>
		public static void RunAsync(this DependencyObject owner, Action action)
		{
			var ev = new System.Threading.ManualResetEvent(false);
			owner.FindAncestor<IOrderView>().DisplayWait();
			System.Threading.ThreadPool.QueueUserWorkItem(state1 =>
			                                                      {
			                                                      	System.Threading.Thread.Sleep(150);
			                                                      	try
			                                                      	{
			                                                      		action.Invoke();
			                                                      	}
			                                                      	catch (Exception e)
			                                                      	{
			                                                      		DiLandApp.Core.Logger.Error("Errore in RunAsync", e);
			                                                      	}
			                                                      	finally
			                                                      	{
			                                                      		// Hiding is queued, not awaited, so the blocked
			                                                      		// caller thread is always released.
			                                                      		owner.Dispatcher.BeginInvoke(new Action(() => owner.FindAncestor<IOrderView>().HideWait()));
			                                                      		ev.Set();
			                                                      	}
			                                                      });
			ev.WaitOne();
		}

		/// <summary>
		/// onConfirmed runs only for an OK result; Cancel or a null result does nothing.
		/// </summary>
		public static void ShowConfirmation(this DependencyObject owner, string message, Action onConfirmed, TimeSpan? timeout = default(TimeSpan?))
		{
			var viewNavigator = owner.GetViewNavigator<OrderViewState>();
			if (viewNavigator == null)
				return;

			var lm = viewNavigator.ViewState.LocManager;
			var control = new MessageBoxPopup(message, MessageBoxButton.OKCancel, lm);
			OpenPopup(owner, control, result =>
			                          	{
			                          		if (result != null && MessageBoxResult.OK == (MessageBoxResult)result)
			                          				onConfirmed();
			                          	}, timeout);
		}

		public static void ShowConfirmationYesNo(this DependencyObject owner, string message, Action<MessageBoxResult> onResult, TimeSpan? timeout = default(TimeSpan?))
		{
			var viewNavigator = owner.GetViewNavigator<OrderViewState>();
			if (viewNavigator == null)
				return;

			var lm = viewNavigator.ViewState.LocManager;
			var control = new MessageBoxPopup(message, MessageBoxButton.YesNo, lm);
			// The result is cast straight to MessageBoxResult and handed on, whichever button
			// closed the popup.
			OpenPopup(owner, control, result => onResult((MessageBoxResult)result), timeout);
		}
		
		public static void ShowMessage(this DependencyObject owner, string message, MessageBoxButton button = MessageBoxButton.OK, Action<object> onClosed = null, TimeSpan? timeout = default(TimeSpan?))
		{
			// The no-op default keeps OpenPopup from receiving a null callback.
			if (onClosed == null) 
                onClosed = new Action<object>(result => {});
			
			var viewNavigator = owner.GetViewNavigator<OrderViewState>();
			if (viewNavigator == null)
				return;
			
			var lm = viewNavigator.ViewState.LocManager;
			var control = new MessageBoxPopup(message, button, lm);
			OpenPopup(owner, control, onClosed, timeout);
		}

		/// <summary>
		/// Only on BramerenLab, for each distinct duplex print product among the items, the summed
		/// quantity should fill whole sheets printed on both sides.
		/// </summary>
		public static void ShowQuantityMultipleWarning(this DependencyObject owner, IEnumerable<PhotoItem> openedItems)
		{
			foreach (var product in openedItems.Select(x => x.Product).Distinct())
				if (DiLandApp.Core.SystemSettings.IsBramerenLab && product is PrintProduct && product.DefaultOutputProfileChannel.IsDuplex)
				{
					var quantity = openedItems.Where(x => x.Product == product).Sum(x => x.Quantity);
					// The step is two sides times PrintsPerSheet. With 4 prints per sheet the step
					// is 8, so a total of 10 leaves 2 and shows the alert, while 16 shows nothing.
					// A PrintsPerSheet of zero makes the modulo throw.
					var success = product.DefaultOutputProfileChannel.PrintsPerSheet * 2;
                    
					if(quantity % success != 0)
					{
						var message = Lang.LocManager.GetString("S_Views_EditPhotos_DuplexOptimizationAlert", success);
						DisplayLongMessage(owner, message);
					}
					
				}
		}

		public static void StartNewTask(this DependencyObject owner, string header, OrderViewTask task)
		{
			owner.FindAncestor<IViewTaskOwner>().StartNewTask(header, task);
		}

		/// <summary>
		/// Returns false at the first distinct product whose summed quantity lies outside its
		/// accepted range, after a message; products totalling zero are skipped. True means every
		/// product passed.
		/// </summary>
		public static bool ValidateGetRangeOfAcceptedPhotos(this DependencyObject owner, IEnumerable<PhotoItem> openedItems)
		{
			foreach (var product in openedItems.Select(x => x.Product).Distinct())
			{
				var range = product.GetRangeOfAcceptedPhotos(null);
				
				var quantity = openedItems.Where(x => x.Product == product).Sum(x => x.Quantity);
				if (quantity != 0)
				{
					if (quantity < range.Minimum || quantity > range.Maximum)
					{
                        var message = string.Empty;
                        var sub_message = string.Empty;
                        
                        if (quantity > range.Maximum)
                            sub_message = Lang.LocManager.GetString("S_Views_RemovePhotosToContinue", quantity - range.Maximum);
                        else
                            sub_message = Lang.LocManager.GetString("S_Views_AddPhotosToContinue", range.Minimum - quantity);
                        
                        // A lower bound above 1 together with a finite maximum gives the range
                        // text, an unbounded maximum gives the minimum text, and anything else
                        // gives the maximum text. For example, range 10 to 20 with 25 photos gives
                        // the range text plus remove 5, range 5 to int.MaxValue with 3 photos
                        // gives the minimum text plus add 2, and range 1 to 20 with 25 photos
                        // gives the maximum text.
                        if (range.Minimum > 1 && range.Maximum < int.MaxValue)
                            message = Lang.LocManager.GetString("S_Views_EditPhotos_RangeOfPhotosAlert", product.Name, range.Minimum, range.Maximum);
                        else if(range.Maximum == int.MaxValue)
                            message = Lang.LocManager.GetString("S_Views_EditPhotos_MinPhotosAlert", product.Name, range.Minimum);
                        else
                            message = Lang.LocManager.GetString("S_Views_EditPhotos_MaxPhotosAlert", product.Name, range.Maximum);
						
						ShowMessage(owner, message + Environment.NewLine + sub_message, MessageBoxButton.OK, result => { });
						return false;
					}
				}
			}

			return true;
		}

		#endregion
	}
}
