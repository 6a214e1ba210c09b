/*
 * Analyzes one face image at a time through a Neurotec biometric client and exposes the results as
 * properties. ObtainComponents is static and should run first; it fetches licenses from the
 * license server and sets the shared Licensed flag. Detect sends the current thresholds and starts
 * an asynchronous segment, quality and template task. OnImageCreated then copies pose, quality,
 * flags and emotions into the properties, computes a crop rectangle and samples the background
 * color from its top corners. It raises TaskDone from a finally block after the results are read.
 */
namespace ValnoRa.Bio
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Linq;
	using System.Windows;
	using Neurotec.Biometrics;
	using Neurotec.Biometrics.Client;
	using Neurotec.Licensing;
	using Size = System.Windows.Size;

	/// <summary>
	/// Each result property is overwritten by the callback, so one instance should run only one
	/// Detect at a time, and its values should be read after TaskDone.
	/// </summary>
	public class Bio : IDisposable
	{
		/// <summary>
		/// Address and Port are the license server endpoint used by ObtainComponents.
		/// </summary>
		const string Address = "/local";
		/// <summary>
		/// A comma-separated list: ObtainComponents splits it per component, while
		/// ReleaseComponents passes the whole string in one call.
		/// </summary>
		const string Components = "Biometrics.FaceDetection,Biometrics.FaceSegmentation,Biometrics.FaceSegmentsDetection,Biometrics.FaceQualityAssessment";
		const int Port = 5000;
		/// <summary>
		/// Created and initialized in the constructor for face work only, and disposed in Dispose.
		/// </summary>
		NBiometricClient biometricClient;

		#region Characteristics
		public int Age { get; private set; }
		public System.Windows.Media.Color BackgroundAverageColor { get; private set; }
		public Rect BackgroundAverageSampleArea1 { get; private set; }
		public Rect BackgroundAverageSampleArea2 { get; private set; }
		public int BackgroundGrayscaleDensity { get; private set; }
		public int BackgroundUniformity { get; private set; } 
		public int BlinkConfidenceThreshold { get; set; }
		public Rect BoundingRect { get; private set; }
		/// <summary>
		/// With the default 35 by 45 size this is 45 / 35 ≈ 1.286, used to turn the crop height
		/// into a width.
		/// </summary>
		public double CropProportion { get {return CropSize.Height/CropSize.Width;}}
		public Rect CropRect { get; private set; }
		public Size CropSize { get;set; }
		/// <summary>
		/// Equal or higher values indicates that the face is wearing dark glasses.
		/// </summary>
		public int DarkGlassesConfidenceThreshold { get; set;}
		/// <summary>
		/// Emotion values detected.
		/// </summary>
		public int EmotionAngerConfidence { get; private set; }
		public int EmotionDisgustConfidence { get; private set; }
		public int EmotionFearConfidence { get; private set; }
		public int EmotionHappinessConfidence { get; private set; }
		public int EmotionNeutralConfidence { get; private set; }
		public int EmotionSadnessConfidence { get; private set; }
		public int EmotionSurpriseConfidence { get; private set; }
		public FaceExpression Expression { get; private set; }
		/// <summary>
		/// Euclidean distance between the eye centers; eyes at (100,120) and (160,120) give 60.
		/// </summary>
		public double EyesDistance
		{
			get
			{
				double dx = RightEyeCenter.X - LeftEyeCenter.X;
				double dy = RightEyeCenter.Y- LeftEyeCenter.Y;
				return Math.Sqrt(dx * dx + dy * dy);
			}
		}
		/// <summary>
		/// Expressed in crop-size units; the crop step divides it by CropSize.Height to get the
		/// fraction of the crop that lies below the eyes.
		/// </summary>
		public double EyesDistanceFromBotton { get; set; }
		/// <summary>
		/// Face height in crop-size units; the crop is scaled by CropSize.Height / FaceHeight,
		/// which is 45 / 26 ≈ 1.73 with the defaults.
		/// </summary>
		public double FaceHeight { get; set;}
		public Rect FaceRect { get; private set; }
		public List<System.Windows.Point> FeaturePoints { get; private set; }
		public Gender Gender { get; private set; }
		/// <summary>
		/// Equal or higher values indicates that the face is wearing glasses.
		/// </summary>
		public int GlassesConfidenceThreshold { get; set;}
		public string ImagePath { get; private set; }
		public bool IsCropOutOfBounds { get; private set; }
		public System.Windows.Point LeftEyeCenter { get; private set; }
		public System.Windows.Point MouthCenter { get; private set; }
		/// <summary>
		/// Equal or higher values indicates that the face's jaw is opened.
		/// </summary>
		public int MouthOpenConfidenceThreshold { get; set; }

		public float Pitch { get; private set; }
		public List<FaceProperties> Properties { get; private set; }
		public int PropertyBlinkConfidence { get; private set; }
		public int PropertyDarkGlassesConfidence { get; private set;}
		public int PropertyGlassesConfidence { get; private set;}
		public int PropertyMouthOpenConfidence { get; private set;}
		public int Quality { get; private set; }

		/// <summary>
		/// Right eye center in point
		/// </summary>
		public System.Windows.Point RightEyeCenter { get; private set; }
		public float Roll { get; private set; }
		public float Sharpness { get; private set; }
		public string Tag { get; set; }
		public BiometricStatus TaskStatus { get; private set; }
		/// <summary>
		/// Holds task.Error from the last callback; the catch block does not change it.
		/// </summary>
		public Exception TastException { get; private set; }
		public float Yaw { get; private set; }
		#endregion
		#region Events
		public event EventHandler TaskDone;
		#endregion
		#region Constructor
		public Bio()
		{
			biometricClient = new NBiometricClient();
			biometricClient.BiometricTypes = NBiometricType.Face;
			biometricClient.UseDeviceManager = false;
			biometricClient.Initialize();
			CropSize = new Size(35, 45);
			// With a crop height of 45 this is 25.
			EyesDistanceFromBotton = CropSize.Height / 1.8; // distance of eye center from the botot of image.
			FaceHeight = 26; // Face rect height relative to image height. Based on a set of samples.
			MouthOpenConfidenceThreshold = 5;
			DarkGlassesConfidenceThreshold = 5;
			GlassesConfidenceThreshold = 5;
			BlinkConfidenceThreshold = 5;
			Properties = new List<FaceProperties>();
			biometricClient.FacesTokenImageWidth = 400;
			biometricClient.FacesDetectAllFeaturePoints = true;
			biometricClient.FacesDetectBaseFeaturePoints = true;
			biometricClient.FacesDetermineGender = true;
			biometricClient.FacesDetermineAge = false;
			biometricClient.FacesDetectProperties = true;
			biometricClient.FacesRecognizeEmotion = true;
			biometricClient.FacesRecognizeExpression = true;
			biometricClient.FacesCreateThumbnailImage = false;
			biometricClient.FacesMaximalRoll = 15f;
			biometricClient.FacesMaximalYaw = 15f;
		}
		#endregion
		#region Methods
		/// <summary>
		/// Obtains NCI license
		/// </summary>
		public static void ObtainComponents()
		{
			// Licensed is set true and then cleared if any one component reports it is not
			// activated. Because the flag is static, it is shared by every instance.
			foreach (string component in Components.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries))
			{
				NLicense.ObtainComponents(Address,Port,component);
			}
			Licensed = true;
			foreach (string component in Components.Split(new char[]{','},StringSplitOptions.RemoveEmptyEntries))
			{
				bool activated =NLicense.IsComponentActivated(component);
				if (!activated)
					Licensed = false;
			}
		}
		/// <summary>
		/// Realesed all NCI licenses. Must be invoked everytime the application closes.
		/// Otherwise the licenses must refresh manually.
		/// </summary>
		public static void ReleaseComponents()
		{
			NLicense.ReleaseComponents(Components);
		}
		
		/// <summary>
		/// Returns at once, and the results arrive later in OnImageCreated. The four thresholds are
		/// read now, so changing them after this call does not affect the pending task.
		/// </summary>
		public void Detect(string imagePath)
		{
			ImagePath = imagePath;

			NFace face = new NFace{ FileName = imagePath };
			NSubject subject = new NSubject();
			// The subject starts with one face; the callback reads Faces[1] as a second face
			// produced by the task.
			subject.Faces.Add(face);
			biometricClient.SetProperty("Faces.MouthOpenConfidenceThreshold", MouthOpenConfidenceThreshold);
			biometricClient.SetProperty("Faces.DarkGlassesConfidenceThreshold", DarkGlassesConfidenceThreshold);
			biometricClient.SetProperty("Faces.GlassesConfidenceThreshold", GlassesConfidenceThreshold);
			biometricClient.SetProperty("Faces.BlinkConfidenceThreshold", BlinkConfidenceThreshold);
			NBiometricTask task = biometricClient.CreateTask(NBiometricOperations.Segment | NBiometricOperations.AssessQuality | NBiometricOperations.CreateTemplate, subject);
			// The subject travels as the async state, so the callback can read the processed faces
			// and dispose the subject.
			biometricClient.BeginPerformTask(task, OnImageCreated, subject);
		}
		/// <summary>
		/// Disposes the biometric client.
		/// </summary>
		public void Dispose()
		{
			if(biometricClient != null)
			{
				biometricClient.Dispose();
			}
		}

		/// <summary>
		/// Clamps a rectangle to the image area. It clips only the right and bottom by shrinking,
		/// so after the left or top is moved to zero the size is kept, and a rectangle fully
		/// outside ends with a zero width or height.
		/// </summary>
		private Rect NormalizeBounds(Rect rect, double maxWidth, double maxHeight)
		{
			if(rect.X < 0)
				rect.X = 0;
			if(rect.Y < 0)
				rect.Y = 0;
			// Example: X=380, Width=40, maxWidth=400 gives Right 420, so Width becomes 20.
			if(rect.Right > maxWidth)
				rect.Width = Math.Max(0, maxWidth - rect.X);
			if(rect.Bottom > maxHeight)
				rect.Height = Math.Max(0, maxHeight - rect.Y);
			return rect;
		}
		private static bool HasArea(Rect rect)
		{
			// Flooring matches the integer crop in OnImageCreated: a width of 0.9 floors to 0, so
			// that sample is skipped and no zero-size crop is requested.
			return Math.Floor(rect.Width) >= 1 && Math.Floor(rect.Height) >= 1;
		}
		private void OnImageCreated(IAsyncResult r)
		{
			// This call sits before the try block, so TaskDone is raised only if it returns.
			NBiometricTask task = biometricClient.EndPerformTask(r);
			try
			{
				#region Retriving information
				// Statuses convert by integer cast, which relies on BiometricStatus using the same
				// numbers as NBiometricStatus.
				TaskStatus = Utils.GetBiometricStatus(task.Status);
				TastException = task.Error;
				// Result properties change only on success with no error; otherwise they keep the
				// values from an earlier Detect.
				if(task.Error == null && task.Status==NBiometricStatus.Ok)
				{
					using(NSubject subject = (NSubject)r.AsyncState)
					{
						// Age, pose, eye and mouth centers and feature points come from the first
						// face; quality, sharpness, background, gender, expression, flags and
						// emotions come from the second.
						NFace fullFrontalFace = subject.Faces[0];
						NFace faceMask = subject.Faces[1];
						NLAttributes faceMaskAttributes = faceMask.Objects.First();
						NLAttributes fullFrontalAttributes=fullFrontalFace.Objects.First();
						Age = fullFrontalAttributes.Age;
						Yaw = fullFrontalAttributes.Yaw;
						Roll = fullFrontalAttributes.Roll;
						Pitch = fullFrontalAttributes.Pitch;
						Sharpness = faceMaskAttributes.Sharpness;
						BackgroundUniformity = faceMaskAttributes.BackgroundUniformity;
						BackgroundGrayscaleDensity = faceMaskAttributes.GrayscaleDensity;
						Expression = Utils.GetFaceExpression(faceMaskAttributes.Expression);
						Gender= Utils.GetGender(faceMaskAttributes.Gender);
						Quality = faceMaskAttributes.Quality;
						Properties.Clear();
						// Each flag value is tested with a bitwise AND and added through the cast
						// in GetProperties, so the list gets one entry per set flag.
						foreach(NLProperties property in Enum.GetValues(typeof(NLProperties)))
						{
							if((faceMaskAttributes.Properties & property) != NLProperties.NotSpecified)
							{
							    Properties.Add(Utils.GetProperties(property));
							}
						}
						FeaturePoints = fullFrontalAttributes.FeaturePoints.Select(x=>new System.Windows.Point(x.X,x.Y)).ToList();
						PropertyBlinkConfidence = faceMaskAttributes.BlinkConfidence;
						PropertyDarkGlassesConfidence = faceMaskAttributes.DarkGlassesConfidence;
						PropertyGlassesConfidence = faceMaskAttributes.GlassesConfidence;
						PropertyMouthOpenConfidence = faceMaskAttributes.MouthOpenConfidence;
						EmotionAngerConfidence = faceMaskAttributes.EmotionAngerConfidence;
						EmotionDisgustConfidence = faceMaskAttributes.EmotionDisgustConfidence;
						EmotionFearConfidence = faceMaskAttributes.EmotionFearConfidence;
						EmotionHappinessConfidence = faceMaskAttributes.EmotionHappinessConfidence;
						EmotionNeutralConfidence = faceMaskAttributes.EmotionNeutralConfidence;
						EmotionSadnessConfidence = faceMaskAttributes.EmotionSadnessConfidence;
						EmotionSurpriseConfidence = faceMaskAttributes.EmotionSurpriseConfidence;
						#region Crop
						// -- Calculating face rect based on maximum dimensions of feature points
						var rect = fullFrontalAttributes.BoundingRect;
						BoundingRect = new Rect( rect.X,rect.Y,rect.Width,rect.Height);
						LeftEyeCenter = new System.Windows.Point(fullFrontalAttributes.LeftEyeCenter.X,fullFrontalAttributes.LeftEyeCenter.Y);
						RightEyeCenter = new System.Windows.Point(fullFrontalAttributes.RightEyeCenter.X,fullFrontalAttributes.RightEyeCenter.Y);
						MouthCenter = new System.Windows.Point(fullFrontalAttributes.MouthCenter.X,fullFrontalAttributes.MouthCenter.Y);
						// These four values find the horizontal and vertical extent of the feature
						// points.
						int minX=int.MaxValue;
						int maxX=0;
						int minY=int.MaxValue;
						int maxY=0;
						foreach(var point in fullFrontalAttributes.FeaturePoints)
						{
							if(point.X<minX) minX=point.X;
							if(point.X>maxX) maxX=point.X;
							if(point.Y<minY) minY=point.Y;
							if(point.Y>maxY) maxY=point.Y;
						}
						int width = maxX-minX;
						// The face height is taken as 1.55 times the feature-point width. A width
						// of 100 gives 155, so FaceRect spans y from maxY-155 to maxY.
						double estimatedMouthY = width * 3.1 / 2.0;
						FaceRect = new Rect(minX,maxY-estimatedMouthY,width,estimatedMouthY);
						if(EyesDistanceFromBotton == 0)
							EyesDistanceFromBotton = CropSize.Height / 1.8;
						if(FaceHeight == 0)
							FaceHeight = CropSize.Height / 1.73;
						// Trace with defaults and FaceRect.Height 155: factor 45/26 ≈ 1.731,
						// faceHeightAdjustment 25/45 ≈ 0.556, fixedFaceHeight ≈ 268.3,
						// fixedFaceWidth ≈ 268.3 / 1.286 ≈ 208.7.
						double factor = CropSize.Height / FaceHeight;
						double faceHeightAdjustment = EyesDistanceFromBotton / CropSize.Height;
						double fixedFaceHeight = FaceRect.Height * factor;
						double fixedFaceWidth = fixedFaceHeight / CropProportion;
						double eyesCenterY = (LeftEyeCenter.Y + RightEyeCenter.Y)/2;
						double eyesToMouthDistance = (FaceRect.Y + estimatedMouthY - eyesCenterY);
						double eyesToMouthProportion = eyesToMouthDistance / estimatedMouthY;
						// This shifts the crop so the eyes land at the target fraction. If the
						// eyes sit midway in FaceRect, the proportion is 0.5 and the shift is
						// (0.556 - 0.5) × 268.3 ≈ 14.9, moving the crop down by about 15.
						double eyesToMouthFixedDistance = faceHeightAdjustment * fixedFaceHeight - eyesToMouthProportion * fixedFaceHeight;
						// Centers the scaled crop on FaceRect horizontally and vertically before
						// the eye shift is added.
						double dx = FaceRect.Left + FaceRect.Width / 2 - fixedFaceWidth / 2;
						double dy = FaceRect.Top + FaceRect.Height / 2 - fixedFaceHeight /2 + eyesToMouthFixedDistance;
						CropRect = new Rect(dx, dy, fixedFaceWidth, fixedFaceHeight);
						IsCropOutOfBounds = false;
						// CropRect itself is not clamped; callers learn it leaves the image only
						// through this flag.
						if(CropRect.Y<0 || CropRect.X < 0 || CropRect.X + CropRect.Width > fullFrontalFace.Image.Width ||CropRect.Y + CropRect.Height > fullFrontalFace.Image.Height)
						{
							IsCropOutOfBounds = true; 
						}
						#endregion
						#region Calculating sample rect
						// The background is sampled with squares one fifth of the crop width
						// placed in the top-left and top-right corners of the crop. A width of
						// 208.7 gives squares about 41.7 wide.
						double width3 = fixedFaceWidth/5;
						var leftRect = new Rect(CropRect.X, CropRect.Y, width3,width3);
						var rightRect = new Rect(CropRect.Right-width3-1, CropRect.Y, width3,width3);
						BackgroundAverageSampleArea1 = NormalizeBounds(leftRect, fullFrontalFace.Image.Width, fullFrontalFace.Image.Height);
						BackgroundAverageSampleArea2 = NormalizeBounds(rightRect, fullFrontalFace.Image.Width, fullFrontalFace.Image.Height);
						// Flooring the clamped rectangles; a sample with no area inside the image
						// is skipped.
						var samples = new List<Bitmap>();
						if(HasArea(BackgroundAverageSampleArea1))
							samples.Add(fullFrontalFace.Image.Crop((UInt32)Math.Floor(BackgroundAverageSampleArea1.X),(UInt32)Math.Floor(BackgroundAverageSampleArea1.Y), (UInt32)Math.Floor(BackgroundAverageSampleArea1.Width), (UInt32)Math.Floor(BackgroundAverageSampleArea1.Height)).ToBitmap());
						if(HasArea(BackgroundAverageSampleArea2))
							samples.Add(fullFrontalFace.Image.Crop((UInt32)Math.Floor(BackgroundAverageSampleArea2.X), (UInt32)Math.Floor(BackgroundAverageSampleArea2.Y), (UInt32)Math.Floor(BackgroundAverageSampleArea2.Width), (UInt32)Math.Floor(BackgroundAverageSampleArea2.Height)).ToBitmap());
						// If neither sample has area, BackgroundAverageColor keeps its previous
						// value.
						if(samples.Count > 0)
						{
							// MergeImages places the samples side by side, and GetAverageColor
							// shrinks the result to one pixel with bicubic scaling to get the mean
							// color.
							using(var merged = Utils.MergeImages(samples.ToArray()))
							{
								BackgroundAverageColor = Utils.GetAverageColor(merged);
							}
						}
						#endregion
					}
				}
				#endregion
			}
			catch
			{
				// Any failure while reading results is reported as InternalError, and TaskDone is
				// still raised by the finally block.
				TaskStatus = BiometricStatus.InternalError;
			}
			finally
			{
				// It is raised from the completion callback, so handlers may run on a different
				// thread than the caller of Detect.
				if(TaskDone != null)
					TaskDone(this, EventArgs.Empty);
			}
		}
		#endregion

		/// <summary>
		/// Set only by ObtainComponents, and true only if every listed component was reported
		/// activated.
		/// </summary>
		public static bool Licensed { get; private set; }
	}
}
