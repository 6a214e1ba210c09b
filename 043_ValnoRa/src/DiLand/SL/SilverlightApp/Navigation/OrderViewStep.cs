/*
 * Wizard steps for the order workflow: each step supplies its inner content through
 * GetOrderContent, which GetContent wraps in an OrderView, and carries flags for the header bar,
 * the button bar and the navigation buttons. A base constructor runs before the derived one, so
 * derived constructors override the defaults set in the base. Job steps build an ExecuteJobView
 * around a Job, and relay steps turn their OnExecute override into that Job. Steps share data
 * through ViewNavigator.ViewState, the OrderViewState that holds the current order, photos and
 * composition item.
 */
namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using static ValnoRa.Base.Lang;
	using ValnoRa.Base.Jobs;
	using ValnoRa.Base.SL.SilverlightApp.Navigation;
	using ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views;

	public abstract class OrderViewStep : ViewStep<OrderViewState>
	{
		/// <summary>
		/// The defaults are an empty title and message, both bars shown and no button forcibly
		/// hidden; derived constructors change these after this one runs.
		/// </summary>
		public OrderViewStep()
		{
			Title = string.Empty;
			InitialMessage = string.Empty;

			DisplayHeaderBar = true;
			DisplayButtonBar = true;

			ForceHideActivateNextViewButton = false;
			ForceHideActivatePreviousViewButton = false;
			ForceHideCancelOrderButton = false;
		}

		public Boolean DisplayButtonBar { get; set; }
		public Boolean DisplayHeaderBar { get; set; }
		public Boolean ForceHideActivateNextViewButton { get; set; }
		public Boolean ForceHideActivatePreviousViewButton { get; set; }
		public Boolean ForceHideCancelOrderButton { get; set; }

		public String InitialMessage { get; set; }
		public String Title { get; set; }

		public abstract FrameworkElement GetOrderContent();

		public override FrameworkElement GetContent()
		{
			return new OrderView(this);
		}
	}
	
	/// <summary>
	/// Steps that take over the whole view without the button bar.
	/// </summary>
	internal abstract class FullControlViewStep : OrderViewStep
	{
		public FullControlViewStep()
		{
			DisplayButtonBar = false;
		}
	}

	/// <summary>
	/// Base for steps that run a Job inside an ExecuteJobView; going back is hidden by default.
	/// </summary>
	internal abstract class ExecuteJobViewStep : FullControlViewStep
	{
		protected abstract Job GetJob();
		/// <summary>
		/// This value is passed to ExecuteJobView and defaults to true; CreateOrderLineViewStep and
		/// LoadOrderViewStep set it to false in their constructors.
		/// </summary>
		public Boolean RunAsync = true;
		public ExecuteJobViewStep()
		{
			ForceHideGoingBack = true;
		}
		public virtual ExecuteJobViewCancelJobStrategy CancelJobStrategy
		{
			get
			{
				return ExecuteJobViewCancelJobStrategy.NotSupported;
			}
		}
		protected virtual Boolean ActivateNextViewOnJobExecuted
		{
			get { return true; }
		}
		protected virtual Boolean IgnoreExceptions
		{
			get { return false; }
		}
		/// <summary>
		/// The message key is localized and logged, and then a new Job is created on each call. The
		/// cancel strategy and callbacks are copied onto the view before the navigator is attached.
		/// </summary>
		public override FrameworkElement GetOrderContent()
		{
			String message = LocManager.GetString(GetMessage());
			Base.Logging.LogManager.GenericLogger.Info(message);

			Job job = GetJob();
			ExecuteJobView view = new ExecuteJobView(message, job, ActivateNextViewOnJobExecuted, IgnoreExceptions, RunAsync)
				       {
				       CancelJobStrategy = CancelJobStrategy,
				       OnCancel = OnCancel,
				       OnAfterCancel = OnAfterCancel,
				       };
			view.SetViewNavigator(ViewNavigator);
			return view;
		}

		public virtual void OnAfterCancel()
		{
		}

		/// <summary>
		/// By default cancelling only asks the job to cancel, and OnAfterCancel does nothing.
		/// </summary>
		public virtual void OnCancel(Job job)
		{
			job.Cancel();
		}

		/// <summary>
		/// Returns a localization key, not display text; GetOrderContent passes it to
		/// LocManager.GetString.
		/// </summary>
		protected virtual String GetMessage()
		{
			return "S_Texts_Wait";
		}
	}

	internal abstract class ExecuteRelayJobViewStep : ExecuteJobViewStep
	{
		protected abstract void OnExecute();
		/// <summary>
		/// Each call wraps OnExecute in a new RelayJob, so the job runs the override against the
		/// navigator's current state.
		/// </summary>
		protected override Job GetJob()
		{
			return new RelayJob(OnExecute);
		}
	}

	internal class CopyAllFilesBeforePreviewViewStep : ExecuteRelayJobViewStep
	{
		protected override void OnExecute()
		{
			// The photo loader is stopped and cleared before any full load starts.
			OrderViewState state = ViewNavigator.ViewState;
			state.PhotoLoader.StopAndClear();
			foreach (var item in state.Order.Photos)
			{
				// Photos with an error are deselected first, so the check below never fully loads
				// them.
				if (item.Error)
				{
					item.IsSelected = false;
				}

				if (item.IsSelected)
				{
					item.FullLoad();
				}
			}
		}
	}

	internal class CreateOrderLineViewStep : ExecuteRelayJobViewStep
	{
		public CreateOrderLineViewStep()
		{
			RunAsync = false;
		}
		protected override void OnExecute()
		{
			OrderViewState state = ViewNavigator.ViewState;

			// A current composition item must be set. Only photos tagged with its id are handed to
			// the product, and the resulting composition replaces any earlier one.
			Domain.CompositionOrderItem item = state.CurrentCompositionOrderItem;

			List<Domain.PhotoItem> list = state.Photos.Where(x => x.CompositionOrderItemId.Equals(item.CompositionOrderItemId)).ToList();
			item.Composition = item.Product.CreateFlexyComposition(item, list);
		}
	}

	internal class EditPhotosViewStep : OrderViewStep
	{
		public EditPhotosViewStep()
		{
			Title = "S_Views_EditPhotos_Title";
		}

		public override FrameworkElement GetOrderContent()
		{
			return new EditPhotosView();
		}
	}

	internal class FlexyCompositionEditorViewStep : OrderViewStep
	{
		public FlexyCompositionEditorViewStep()
		{
		}

		public override FrameworkElement GetOrderContent()
		{
			return new FlexyCompositionEditorView();
		}
	}

	internal class ImportPhotosViewStep : OrderViewStep
	{
		public ImportPhotosViewStep()
		{
			Title = "S_Views_DragOrSelectPhotos_Title";
		}

		public override FrameworkElement GetOrderContent()
		{
			return new ImportPhotosView();
		}
	}

	internal class InitializeOrderViewStep : ExecuteRelayJobViewStep
	{
		protected override void OnExecute()
		{
			OrderViewState state = this.ViewNavigator.ViewState;
			// An existing order is kept, and a new one is created only when none is loaded.
			if (state.Order == null)
			{
				state.Order = new Domain.Order();
			}
		}
	}

	internal class InitViewStep : ExecuteRelayJobViewStep
	{
		/// <summary>
		/// This text is passed to LocManager.GetString in the same way as the default key.
		/// </summary>
		protected override String GetMessage()
		{
			return "operazione in corso...";
		}
		/// <summary>
		/// The job only waits two seconds and changes no state.
		/// </summary>
		protected override void OnExecute()
		{
			System.Threading.Thread.Sleep(2000);
		}
	}

	internal class InsertPhotoBookTitleViewStep : OrderViewStep
	{
		public InsertPhotoBookTitleViewStep()
		{
			Title = "S_Views_InsertPhotoBookTitle_Title";
		}

		public override FrameworkElement GetOrderContent()
		{
			var state = ViewNavigator.ViewState;
			var x = state.CurrentCompositionOrderItem;
			// Null or empty input returns the localized error text. Otherwise the title is stored
			// on the item, and returning null signals success.
			Func<String, String> validate = a => {
											   if (String.IsNullOrEmpty(a))
											   {
												   return LocManager.GetString("S_Views_InsertPhotoBookTitle_ValueIsMissing");
											   }

											   x.PhotoBookTitle = a;
											   return null;
			};
			return new InsertTextView(x.PhotoBookTitle, validate);
		}

		/// <summary>
		/// The step is shown only when a current item exists and its product is a photo book.
		/// </summary>
		protected override Boolean Display()
		{
			Domain.CompositionOrderItem item = ViewNavigator.ViewState.CurrentCompositionOrderItem;
			return item != null && item.Product is Domain.Products.PhotoBookProduct;
		}
	}

	internal class LoadOrderViewStep : ExecuteRelayJobViewStep
	{
		private String orderDirectoryName;

		public LoadOrderViewStep(String orderDirectoryName)
		{
			RunAsync = false;
			this.orderDirectoryName = orderDirectoryName;
		}

		protected override void OnExecute()
		{
			OrderViewState state = ViewNavigator.ViewState;
			// History is cleared first. Then Order.xml in the named subfolder of the orders
			// directory is read, and PrepareAfterLoad runs on the loaded order.
			ViewNavigator.ClearHistory();

			Base.IO.FileInfoEx file = Domain.DiLandRepository.Current.OrdersDirectory.GetChildDirectory(orderDirectoryName).GetChildFile("Order.xml");
			StoredObject<Domain.Order> storedObject = new StoredObject<Domain.Order>(file.FullName);
			state.Order = storedObject.Object;
			state.Order.PrepareAfterLoad();
		}
	}

	internal class OrderResettingViewStep : ExecuteRelayJobViewStep
	{
		public OrderResettingViewStep()
		{
			DisplayHeaderBar = false;
			DisplayButtonBar = false;
		}

		protected override void OnExecute()
		{
			OrderViewState state = ViewNavigator.ViewState;
			// Only the directory of an unsaved order is removed, its contents first. Deletion
			// failures are ignored, and the state reset and history clear run either way.
			if (state.Order != null && !state.Order.IsSaved)
			{
				try
				{
					state.Order.Directory.SafeDeleteContent();
					state.Order.Directory.SafeDelete();
				}
				catch (Exception)
				{
				}
			}

			state.Reset();
			ViewNavigator.ClearHistory();
		}
	}

	internal class OrderSummaryViewStep : OrderViewStep
	{
		public OrderSummaryViewStep()
		{
			Title = "S_Views_OrderSummary_Title";
			// As the summary step, it hides the next button.
			ForceHideActivateNextViewButton = true;
		}

		public override FrameworkElement GetOrderContent()
		{
			return new OrderSummaryView();
		}
	}
}
