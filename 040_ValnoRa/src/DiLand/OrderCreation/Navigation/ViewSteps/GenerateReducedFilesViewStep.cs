namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	using System.Collections.Generic;
    using System.Linq;
    using MediaLoading;
	using Base;
	using ValnoRa.Base.Jobs;
	using Library.Domain.Products;

	/// <summary>
	/// OrderCreation Step that lets the application generate low-quality thumbnails
    /// for the selected photo items of the current order.
	/// </summary>
	internal class GenerateReducedFilesViewStep : ExecuteJobViewStep
	{
		/// <summary>
		/// A message to be displayed to the user for the job duration.
		/// If this parameter is null then the default job-specific message will be used.
		/// </summary>
		private readonly string message;

		/// <summary>
		/// Initializes a new instance of the <see cref="GenerateReducedFilesViewStep" /> class.
		/// </summary>
		/// <param name="message">A message to be displayed to the user for the job duration.
		/// If this parameter is null then the default job-specific message will be used.</param>
		public GenerateReducedFilesViewStep(string message = null)
		{
			this.message = message;
		}

		#region Protected methods

		/// <summary>
        /// If this method returns true then the proper views will be visualized.
        /// Otherwise, the step will be skipped.
        /// </summary>
        /// <returns>
        /// A System.Boolean value.
        /// </returns>
        protected override bool Display()
        {
			var photoLoader = this.ViewNavigator.ViewState.PhotoLoader;
			if (photoLoader == null) return false;

			var orderLine = this.ViewNavigator.ViewState.GetCurrentOrderLine();
			// With no current order line the step still runs.
			if (orderLine == null) return true;

			if (orderLine.Product != null)
			{
				// Passport-photo and gadget products always run the step, whatever their
				// composition XML holds.
				if (orderLine.Product.IsPassportPhoto) return true;
				if (orderLine.Product is GadgetProduct) return true;
			}

			return orderLine.FlexyCompositionXml.HasContent();
        }

        /// <summary>
        /// Return a job to be executed.
        /// </summary>
        /// <returns>
        /// The job to be executed.
        /// </returns>
        protected override Job GetJob()
        {
            var viewState = this.ViewNavigator.ViewState;

			// The loader is suspended before its items are read, so the selection is taken while
			// loading is paused; nothing in this step resumes it.
			viewState.PhotoLoader.Suspend();

			var selectedItems = viewState.PhotoLoader.Items
                .OfType<PhotoItem>()
                .Where(x => x.Selected)
                .ToList();

            var job = new GenerateReducedFilesJob(selectedItems);
			// Items are processed concurrently; each ExecuteOnItem call touches only its own item.
			job.ExecuteInParallel = true;

            return job;
        }

		/// <summary>
		/// OrderCreation Step job that generates the low-quality files for
		/// specified items collection.
		/// </summary>
		private class GenerateReducedFilesJob : CollectionJob<PhotoItem>
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="GenerateReducedFilesJob" /> class.
			/// </summary>
			/// <param name="items">Collection of items for wich the low-quality file needs to be generated in the background.</param>
			public GenerateReducedFilesJob(ICollection<PhotoItem> items)
				: base(items)
			{
			}

			/// <summary>
			/// Execute job action on a specified item.
			/// </summary>
			/// <param name="item">Photo item to be processed.</param>
			protected override void ExecuteOnItem(PhotoItem item)
			{
				item.GenerateReducedFile();
				// Version is raised only after GenerateReducedFile returns; if generation throws,
				// Version stays unchanged.
				item.Version++;
			}
		}

		/// <summary>
		/// Returns the job-specific current message.
		/// </summary>
		/// <returns>The message to display for current view.</returns>
		protected override string GetMessage()
		{
			// A message without content falls back to the job's default message.
			if (this.message.HasContent()) return this.message;
			return base.GetMessage();
		}
		#endregion
	}
}
