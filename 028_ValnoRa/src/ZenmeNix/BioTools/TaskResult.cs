/*
 * Holds everything one Detect call reports: task status and error, pose, attribute confidences,
 * ICAO warnings, crop geometry and background measures. Bio fills the value-typed properties by
 * matching names against the Neurotec attribute objects through reflection. Renaming such a
 * property therefore silently stops it from being filled, while list properties are set
 * explicitly. When the task does not finish with an Ok status, only TaskStatus and TaskException
 * are set.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ValnoRa.ZenmeNix.BioTools
{
	public class TaskResult
	{
		#region Properties

		public Color BackgroundAverageColor { get; set; }
		public int BackgroundUniformity { get; set; }
		public int BeardConfidence { get; set; }
		public int BlinkConfidence { get; set; }
		public int Contrast { get; set; }
		/// <summary>
		/// The chosen crop in original-image pixels; when IsCropOutOfBounds is true it is the last
		/// grid candidate and can extend past the image.
		/// </summary>
		public Rect CropRect { get; set; }
		public int DarkGlassesConfidence { get; set; }
		public int EmotionAngerConfidence { get; set; }
		public int EmotionContemptConfidence { get; set; }
		public int EmotionDisgustConfidence { get; set; }
		public int EmotionFearConfidence { get; set; }
		public int EmotionHappinessConfidence { get; set; }
		public int EmotionNeutralConfidence { get; set; }
		public int EmotionSadnessConfidence { get; set; }
		public int EmotionSurpriseConfidence { get; set; }
		public int ExpressionConfidence { get; set; }
		public int FaceDarknessConfidence { get; set; }
		public List<Point> FeaturePoints { get; set; }
		public double FeaturePointsMaxX { get; set; }
		public double FeaturePointsMaxY { get; set; }
		/// <summary>
		/// The X bounds come from the feature points, MaxY is the lowest feature point, and MinY is
		/// the estimated head top.
		/// </summary>
		public double FeaturePointsMinX { get; set; }
		public double FeaturePointsMinY { get; set; }
		public int GlassesConfidence { get; set; }
		public int GlassesReflectionConfidence { get; set; }
		public int GrayscaleDensity { get; set; }
		public int HatConfidence { get; set; }
		public List<IcaoWarnings> IcaoWarnings { get; set; }
		public bool IsCropOutOfBounds { get; set; }
		public Point LeftEyeCenterPoint { get; set; }
		/// <summary>
		/// Stays 0 when no in-bounds crop candidate exists or the uniformity step fails.
		/// </summary>
		public int LeftRightBackgroundDeltaDifference { get; set; }
		public int LookingAwayConfidence { get; set; }
		/// <summary>
		/// Set only when both the best and the fallback crop fail the head-clearance test.
		/// </summary>
		public bool MaybeIsCropOutOfBounds { get; set; }
		public int MouthOpenConfidence { get; set; }
		public int MustacheConfidence { get; set; }
		public int Noise { get; set; }
		public int OriginalImageHeight { get; set; }
		public int OriginalImageWidth { get; set; }
		public float Pitch { get; set; }
		public int PixelationConfidence { get; set; }
		public int Quality { get; set; }
		public int RedEyeConfidence { get; set; }
		public Point RightEyeCenterPoint { get; set; }
		public float Roll { get; set; }
		public int Saturation { get; set; }
		public float Sharpness { get; set; }
		public int SkinReflectionConfidence { get; set; }
		public Exception TaskException { get; set; }
		/// <summary>
		/// InternalError when processing the result threw; otherwise mapped from the Neurotec
		/// status.
		/// </summary>
		public BiometricStatus TaskStatus { get; set; }
		public int UnnaturalSkinToneConfidence { get; set; }
		public double UsedEyesDistanceFromBottom { get; set; }
		public double UsedFaceHeight { get; set; }
		public int WashedOutConfidence { get; set; }
		public float Yaw { get; set; }

		#endregion
	}
}
