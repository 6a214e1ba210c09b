using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Helpers
{
    /// <summary>
    /// Judges the biometric detection of a passport photo against the thresholds of the settings:
    /// each value passes, warns (past its warning threshold) or fails.
    /// </summary>
    public static class BioHelper
    {
        /// <summary>
        /// The checks of the photo's detection, as ManageBioResult judged them; a photo the
        /// detection could not read fails the input check alone.
        /// </summary>
        public static List<BioResultViewModel> GetBioResult(PhotoItem item, OrderViewState state)
        {
            var result = new List<BioResultViewModel>();
            BioResult bio = item.BioResult;
            if (bio == null || !bio.TaskStatusOk)
            {
                result.Add(new BioResultViewModel(false, "S_Bio_InputFileIsWrong"));
                return result;
            }

            result.Add(new BioResultViewModel(bio.BlinkError, "S_Bio_Blink"));
            result.Add(new BioResultViewModel(bio.DarkGlassesError, "S_Bio_DarkGlasses"));
            result.Add(new BioResultViewModel(bio.GlassesError, "S_Bio_Glasses"));
            result.Add(new BioResultViewModel(bio.GlassesReflectionError, "S_Bio_GlassesReflection"));
            result.Add(new BioResultViewModel(bio.MouthOpenError, "S_Bio_MouthOpen"));
            result.Add(new BioResultViewModel(bio.RedEyeError, "S_Bio_RedEye"));
            result.Add(new BioResultViewModel(bio.SkinReflectionError, "S_Bio_SkinReflection"));
            result.Add(new BioResultViewModel(bio.QualityError, "S_Bio_Quality"));
            result.Add(new BioResultViewModel(bio.BackgroundUniformityError, "S_Bio_BackgroundUniformity"));
            return result;
        }

        /// <summary>
        /// The report image of the photo: its thumbnail with each check and how it went.
        /// </summary>
        public static FrameworkElement GetBioValidation(PhotoItem item, OrderViewState state)
        {
            var panel = new StackPanel { Background = System.Windows.Media.Brushes.White };
            panel.Children.Add(new Image { Source = item.Thumbnail, Height = 150 });
            foreach (BioResultViewModel check in GetBioResult(item, state))
            {
                panel.Children.Add(new TextBlock { Text = check.PropertyName + ": " + check.PassedResult });
            }

            var control = new UserControl { Content = panel, Width = 300, Height = 300 };
            control.Measure(new Size(300, 300));
            control.Arrange(new Rect(0, 0, 300, 300));
            return control;
        }

        /// <summary>
        /// Judges each value of the detection against the settings, then applies the face crop it
        /// found unless the customer changed the crop; a crop out of the photo gives the product's
        /// default crop back.
        /// </summary>
        public static void ManageBioResult(PhotoItem item, BioResult bioResult)
        {
            if (bioResult == null)
            {
                return;
            }

            var s = DiLandApp.Core.Settings;
            bioResult.BlinkError = Above(bioResult.BlinkConfidence, s.BiometricBlinkConfidenceThreshold, s.BiometricWarningBlinkConfidenceThreshold);
            bioResult.DarkGlassesError = Above(bioResult.DarkGlassesConfidence, s.BiometricDarkGlassesConfidenceThreshold, s.BiometricWarningDarkGlassesConfidenceThreshold);
            bioResult.GlassesError = Above(bioResult.GlassesConfidence, s.BiometricGlassesConfidenceThreshold, s.BiometricWarningGlassesConfidenceThreshold);
            bioResult.GlassesReflectionError = Above(bioResult.GlassesReflectionConfidence, s.BiometricGlassesReflectionConfidenceThreshold, s.BiometricWarningGlassesReflectionConfidenceThreshold);
            bioResult.MouthOpenError = Above(bioResult.MouthOpenConfidence, s.BiometricMouthOpenConfidenceThreshold, s.BiometricWarningMouthOpenConfidenceThreshold);
            bioResult.RedEyeError = Above(bioResult.RedEyeConfidence, s.BiometricRedEyeConfidenceThreshold, s.BiometricWarningRedEyeConfidenceThreshold);
            bioResult.SkinReflectionError = Above(bioResult.SkinReflectionConfidence, s.BiometricSkinReflectionConfidenceThreshold, s.BiometricWarningSkinReflectionConfidenceThreshold);
            bioResult.QualityError = Below(bioResult.Quality, s.BiometricQualityThreshold, s.BiometricWarningQualityThreshold);
            bioResult.BackgroundUniformityError = Below(bioResult.BackgroundUniformity, s.BiometricBackgroundUniformityThreshold, s.BiometricWarningBackgroundUniformityThreshold);

            if (item.IsDefaultCropChanged)
            {
                return;
            }

            if (bioResult.IsCropOutOfBounds || bioResult.CropRect.IsEmpty)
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

        /// <summary>
        /// A defect's confidence: an error above the threshold, a warning above the warning one.
        /// </summary>
        private static BioResultError Above(int value, int threshold, int warningThreshold)
        {
            return value > threshold ? BioResultError.ErrorOccurred : (warningThreshold > 0 && value > warningThreshold ? BioResultError.Occurred : BioResultError.Passed);
        }

        /// <summary>
        /// A quality: an error below the threshold, a warning below the warning one.
        /// </summary>
        private static BioResultError Below(int value, int threshold, int warningThreshold)
        {
            return value < threshold ? BioResultError.ErrorOccurred : (value < warningThreshold ? BioResultError.Occurred : BioResultError.Passed);
        }
    }
}
