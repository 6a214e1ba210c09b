/*
 * Runs biometric checks on the order's passport photos before the result page. It pauses the photo
 * loader and gathers the selected passport photos, or the current selection when none are found
 * yet. For each photo it reuses a result cached by file hash or runs fresh detection, then stores
 * the result in the view state and writes a validation image.
 */
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Utils;
using ValnoRa.Base.Workers;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class PrepareBioViewStep : ExecuteRelayJobViewStep
    {
        /// <summary>
        /// Tells the base step to ignore exceptions from OnExecute instead of stopping the flow.
        /// </summary>
        protected override bool IgnoreExceptions
        {
            get
            {
                return true;
            }
        }

        public PrepareBioViewStep()
        {
            IsIndeterminate = true;
        }

        protected override bool Display()
        {
            return ViewNavigator.ViewState.ShowBioViewSteps;
        }

        private readonly Dictionary<string, PhotoItem> photos = new Dictionary<string, PhotoItem>();

        protected override void OnExecute()
        {
            var loader = ViewNavigator.ViewState.PhotoLoader;
            // Captured before Suspend so that the finally block resumes only a loader that was
            // running, leaving a stopped one stopped.
            var wasOperating = loader.Status == WorkerStatus.Started;

            loader.Suspend();
            try
            {
            photos.Clear();
            
            var items =
                new AllSelectedPhotosMediaFilter(loader).GetFilteredItems().Cast<PhotoItem>()
                .Where(x => x.Product != null && x.Product.IsPassportPhoto)
                .ToList();

            // Results are rebuilt on every run, so photos removed since the last pass leave no
            // stale entries for BioResultViewStep to read.
            ViewNavigator.ViewState.BioResult.Clear();

            var state = ViewNavigator.ViewState;
            // Falls back to the current selection only when the filter found nothing and the
            // step's product is itself a passport photo.
            if (items.Count == 0 && state.Product != null && state.Product.IsPassportPhoto)
            {
                // Still not printed
                items = state.SelectedPhotos.ToList();
            }
            foreach (var item in items)
            {
                item.CopyLocal();
                try
                {
                    var hash = item.FullFile.Hash();
                    BioResult bioResult;
                    // A cache hit with a non-null result skips detection. A miss, a null entry, or
                    // any exception while hashing falls through to DetectBio below.
                    if (state.BioResultHashes.TryGetValue(hash, out bioResult))
                    {
                        if (bioResult != null)
                        {
                            state.BioResult[item] = bioResult;

                            // The crop is adjusted only while the user has not changed the default
                            // crop. An out-of-bounds detected crop resets it; otherwise the
                            // detected rectangle is converted using BioReducedSize and PixelSize
                            // and then applied.
                            if (!item.IsDefaultCropChanged)
                            {
                                if (bioResult.IsCropOutOfBounds)
                                {
                                    item.ResetCrop();
                                }
                                else
                                {
                                    item.CropRect = SizeUtils.GetReducedRect(item.BioReducedSize, bioResult.CropRect, item.PixelSize);
                                    item.UpdateCrop();
                                }

                                item.ResetIsDefaultCropChanged();
                            }
                            GenerateReportFile(item);
                            continue;
                        }
                    }
                }
                catch (Exception exc)
                {
                    Logger.Error(exc);
                }

                // Fresh detection stores its result on the item, and BioHelper processes it before
                // the report is written and the result is recorded in the view state.
                item.DetectBio(true);
                BioHelper.ManageBioResult(item, item.BioResult);

                GenerateReportFile(item);
                ViewNavigator.ViewState.BioResult[item] = item.BioResult;
            }

            }
            finally
            {
                if (wasOperating)
                {
                    loader.Resume();
                }
            }
        }

        /// <summary>
        /// Writes a .ppval image next to the photo, except on AlviVik systems without the biometric
        /// ID option.
        /// </summary>
        private void GenerateReportFile(PhotoItem item)
        {
            if (DiLandApp.Core.SystemSettings.IsAlviVik && !ViewNavigator.ViewState.AlviVikBiometricID)
            {
                return;
            }

            var file = item.FullFile.GetFileWithChangedExtension(".ppval");
            var userControl = BioHelper.GetBioValidation(item, ViewNavigator.ViewState);
            userControl.SaveToFile(300, 300, file.FullName, 90);
        }
    }
}
