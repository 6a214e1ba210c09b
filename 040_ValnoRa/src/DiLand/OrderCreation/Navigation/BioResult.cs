/*
 * Holds the outcome of a face and background analysis of one photo as plain settable properties,
 * with no logic or checks of its own, so whatever fills it decides every value and its range.
 */
using System.Windows;
using System.Windows.Media;

namespace ValnoRa.DiLand.OrderCreation.Navigation
{
    public class BioResult
    {
        /// <summary>
        /// This is a WPF Color struct, so an unset value is transparent black with all channels
        /// zero, not null.
        /// </summary>
        public Color BackgroundAverageColor { get; set; }

        /// <summary>
        /// The crop around the face, in pixels of the reduced photo the detection read.
        /// </summary>
        public Rect CropRect { get; set; }
        /// <summary>
        /// Nothing here limits the int scores, so any int value is kept as set.
        /// </summary>
        public int BackgroundGrayscaleDensity { get; set; }
        public int BackgroundUniformity { get; set; }
        public int EmotionAngerConfidence { get; set; }
        public int EmotionDisgustConfidence { get; set; }
        public int EmotionFearConfidence { get; set; }
        public int EmotionHappinessConfidence { get; set; }
        public int EmotionNeutralConfidence { get; set; }
        public int EmotionSadnessConfidence { get; set; }
        public int EmotionSurpriseConfidence { get; set; }
        public bool IsCropOutOfBounds { get; set; }
        public bool IsMale { get; set; }
        public int PropertyBlinkConfidence { get; set; }
        public int PropertyDarkGlassesConfidence { get; set; }
        public int PropertyGlassesConfidence { get; set; }
        public int PropertyMouthOpenConfidence { get; set; }
        public int Quality { get; set; }
        public bool Rotation { get; set; }
        /// <summary>
        /// Sharpness is the only floating-point measure; every other score is a whole number.
        /// </summary>
        public float Sharpness { get; set; }
    }
}
