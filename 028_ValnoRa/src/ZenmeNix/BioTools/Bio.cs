/*
 * Wraps a Neurotec face client that analyses one image file at a time and turns the result into a
 * crop rectangle plus quality data. Detect starts an asynchronous segment, quality and template
 * task, and OnImageCreated, its completion callback, gathers the attributes into a TaskResult. It
 * then derives a face rectangle from the feature points and searches a grid of face-height and
 * eye-position values for the best crop. It also samples the background colour from the crop's top
 * corners and raises TaskDone. CropSize and the FaceHeight and EyesDistanceFromBotton ranges drive
 * that search, so set them before calling Detect. The eye, mouth, face-rectangle and
 * background-sample properties are overwritten by each completed task.
 */
using Neurotec.Biometrics;
using Neurotec.Biometrics.Client;
using Neurotec.Images;
using Neurotec.Licensing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Color = System.Windows.Media.Color;
using NSubject = Neurotec.Biometrics.NSubject;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Windows.Size;

namespace ValnoRa.ZenmeNix.BioTools
{
	/// <summary>
	/// Owns one NBiometricClient for face work; Dispose releases it.
	/// </summary>
	public class Bio : IDisposable
	{
		#region Fields

		/// <summary>
		/// Together with Port, names the license server that ObtainComponents asks for each
		/// component.
		/// </summary>
		private const string Address = "/local";
		/// <summary>
		/// Split on commas into four component names for obtaining and checking, but passed whole
		/// to ReleaseComponents.
		/// </summary>
		private const string Components = "Biometrics.FaceDetection,Biometrics.FaceSegmentation,Biometrics.FaceSegmentsDetection,Biometrics.FaceQualityAssessment";
		private const int Port = 5000;
		private NBiometricClient biometricClient;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes the client before applying the face options below, so each option applies to
		/// the already-initialized client.
		/// </summary>
		public Bio()
		{
			// Detect copies this onto the client before every task, so later changes to the
			// property take effect on the next call.
			FacesMaximalYaw = 15;
			this.biometricClient = new NBiometricClient() { BiometricTypes = NBiometricType.Face, UseDeviceManager = false };
			biometricClient.Initialize();
			biometricClient.FacesDetectAllFeaturePoints = true;
			biometricClient.FacesDetectBaseFeaturePoints = true;
			biometricClient.FacesDetermineGender = false;
			biometricClient.FacesDetermineAge = true;
			biometricClient.FacesDetectProperties = true;
			biometricClient.FacesRecognizeEmotion = false;
			biometricClient.FacesRecognizeExpression = false;
			biometricClient.FacesCreateThumbnailImage = false;
			biometricClient.FacesMaximalRoll = 180;
			biometricClient.FacesMaximalYaw = 15f;
			biometricClient.FacesCheckIcaoCompliance = true;
			biometricClient.FacesQualityThreshold = 1;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Static, so it reflects the last ObtainComponents call for every instance.
		/// </summary>
		public static bool Licensed { get; private set; }
		public Rect BackgroundAverageSampleArea1 { get; private set; }
		public Rect BackgroundAverageSampleArea2 { get; private set; }
		public Rect BoundingRect { get; private set; }
		/// <summary>
		/// Height over width, e.g. CropSize 35x45 gives 45/35 ≈ 1.286; a zero width gives infinity
		/// or NaN.
		/// </summary>
		public double CropProportion => CropSize.Height / CropSize.Width;
		public Size CropSize { get; set; }
		/// <summary>
		/// Straight-line distance between the eye centres, e.g. (100,120) and (160,128) gives
		/// sqrt(60²+8²) ≈ 60.53.
		/// </summary>
		public double EyesDistance
		{
			get
			{
				var dx = RightEyeCenter.X - LeftEyeCenter.X;
				var dy = RightEyeCenter.Y - LeftEyeCenter.Y;
				return Math.Sqrt(dx * dx + dy * dy);
			}
		}
		/// <summary>
		/// Together with the Max value, bounds the eye-to-crop-bottom distance, in CropSize units,
		/// that the crop search steps through in 0.5 increments.
		/// </summary>
		public double EyesDistanceFromBottonMax { get; set; }
		public double EyesDistanceFromBottonMin { get; set; }
		public double FaceCenterY { get; set; }
		/// <summary>
		/// With FaceHeightMin, bounds the face heights (in CropSize units) tried by the crop
		/// search; their midpoint is the target used for FaceHeightError.
		/// </summary>
		public double FaceHeightMax { get; set; }
		public double FaceHeightMin { get; set; }
		public Rect FaceRect { get; private set; }
		public float FacesMaximalYaw { get; set; }
		/// <summary>
		/// Share of the chosen crop's height, from its top, that the left/right uniformity check
		/// examines; zero or less uses the full height.
		/// </summary>
		public int LeftRightBackgroundUniformityPercentage { get; set; } = 80;
		public int LeftRightBackgroundUniformityTolerance { get; set; } = 8;
		public string ImagePath { get; private set; }
		public Point LeftEyeCenter { get; private set; }
		public Point MouthCenter { get; private set; }
		public Point RightEyeCenter { get; private set; }
		public string Tag { get; set; }

		#endregion

		#region Events

		/// <summary>
		/// Raised from OnImageCreated's finally block, so handlers get a result even when the task
		/// or the processing failed.
		/// </summary>
		public event EventHandler<TaskDoneEventArgs> TaskDone;

		#endregion

		#region Methods

		/// <summary>
		/// Turns trial mode on when asked but never turns it off, then requests every component.
		/// Licensed ends up true only if every component reports activated afterwards.
		/// </summary>
		public static bool ObtainComponents(bool trial = false)
		{
			if (trial && !NLicenseManager.TrialMode)
			{
				NLicenseManager.TrialMode = true;
			}

			foreach (var component in Components.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				NLicense.ObtainComponents(Address, Port, component);
			}

			Licensed = true;

			// Checks all components without stopping early; any single inactive one leaves
			// Licensed false.
			foreach (var item in Components.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (!NLicense.IsComponentActivated(item))
				{
					Licensed = false;
				}
			}

			return Licensed;
		}

		public static void ReleaseComponents()
		{
			NLicense.ReleaseComponents(Components);
		}

		/// <summary>
		/// Returns at once; the outcome arrives only through TaskDone once OnImageCreated has run.
		/// </summary>
		public void Detect(string imagePath)
		{
			this.ImagePath = imagePath;
			var face = new NFace();
			face.FileName = imagePath;
			var subject = new NSubject();
			subject.Faces.Add(face);
			biometricClient.FacesMaximalYaw = FacesMaximalYaw;
			// The subject is passed as the async state so the callback can read the processed
			// faces back from it.
			var t = biometricClient.CreateTask(NBiometricOperations.Segment | NBiometricOperations.AssessQuality | NBiometricOperations.CreateTemplate, subject);
			// Asynchronously executes biometric task.
			biometricClient.BeginPerformTask(t, OnImageCreated, subject);
		}

		public void Dispose()
		{
			if (this.biometricClient != null)
			{
				this.biometricClient.Dispose();
			}
		}

		/// <summary>
		/// Clamps a rectangle into [0,maxWidth]x[0,maxHeight]. Moving a negative X or Y to 0 keeps
		/// the width and height, e.g. X=-5,W=20 becomes X=0,W=20. Only a right or bottom edge past
		/// the limit is trimmed. If X already exceeds maxWidth the new width is negative, and WPF
		/// Rect throws.
		/// </summary>
		private Rect NormalizeBounds(Rect rect, double maxWidth, double maxHeight)
		{
			if (rect.X < 0)
			{
				rect.X = 0;
			}
			if (rect.Y < 0)
			{
				rect.Y = 0;
			}
			if (rect.Right > maxWidth)
			{
				rect.Width = maxWidth - rect.X;
			}
			if (rect.Bottom > maxHeight)
			{
				rect.Height = maxHeight - rect.Y;
			}
			return rect;
		}

		private void OnImageCreated(IAsyncResult r)
		{
			// Called before the try, so only failures after this call are mapped to InternalError.
			NBiometricTask biometricTask = biometricClient.EndPerformTask(r);
			TaskResult res = new TaskResult();
			try
			{
				res.TaskStatus = Utils.GetBiometricStatus(biometricTask.Status);
				res.TaskException = biometricTask.Error;
				// Everything below needs a clean Ok status; otherwise res carries just the status
				// and error.
				if (biometricTask.Error == null && biometricTask.Status == NBiometricStatus.Ok)
				{
					using (var subject = (NSubject)r.AsyncState)
					{
						NFace face = subject.Faces[0];
						// The code expects a second face on the subject after the task and reads
						// it as the analysed one; both faces' first detected object supply
						// attributes.
						NFace faceAnalized = subject.Faces[1];
						var attributes = faceAnalized.Objects.First();
						var attributesOriginal = face.Objects.First();
						res.FeaturePoints = attributesOriginal.FeaturePoints.Select(x => new Point(x.X, x.Y)).ToList();
						var resType = res.GetType();
						// Copies each readable property whose name matches a value-typed
						// TaskResult property. The second object runs last, so its values win on
						// shared names.
						foreach (var item in new[] { attributesOriginal, attributes })
						{
							foreach (PropertyInfo pi in item.GetType().GetProperties().Where(x => x.CanRead))
							{
								var prop = resType.GetProperty(pi.Name);
								if (prop != null && prop.PropertyType.IsValueType)
								{
									prop.SetValue(res, pi.GetValue(item));
								}
							}
						}
						// Set after the reflection copy so the pose always comes from the original
						// face's attributes.
						res.Yaw = attributesOriginal.Yaw;
						res.Roll = attributesOriginal.Roll;
						res.Pitch = attributesOriginal.Pitch;
						res.IcaoWarnings = new List<IcaoWarnings>();
						// Adds every warning value that shares any bit with the reported flags;
						// None shares none and is skipped.
						foreach (NIcaoWarnings item in Enum.GetValues(typeof(NIcaoWarnings)))
						{
							if ((attributes.IcaoWarnings & item) != NIcaoWarnings.None)
							{
								res.IcaoWarnings.Add(Utils.GetIcaoWarnings(item));
							}
						}

						//basic fp
						LeftEyeCenter = new Point(attributesOriginal.LeftEyeCenter.X, attributesOriginal.LeftEyeCenter.Y);
						RightEyeCenter = new Point(attributesOriginal.RightEyeCenter.X, attributesOriginal.RightEyeCenter.Y);
						MouthCenter = new Point(attributesOriginal.MouthCenter.X, attributesOriginal.MouthCenter.Y);

						//calcule referitoare la rectangle
						ushort top = attributesOriginal.FeaturePoints.Max(p => p.Y);
						ushort right = attributesOriginal.FeaturePoints.Max(p => p.X);
						ushort left = attributesOriginal.FeaturePoints.Min(p => p.X);
						// Head height as a multiple of the eye-line-to-bottom distance: 2.2 under
						// age 9, 2.1 for ages 9 to 12, 2 otherwise.
						var ratioHeight = 2d;
						if (attributesOriginal.Age < 9)
						{
							ratioHeight = 2.2;
						}
						else if(attributesOriginal.Age <= 12)
						{
							ratioHeight = 2.1;
						}

						var faceWidth = right - left;
						var centruPtEyes = (attributesOriginal.LeftEyeCenter.Y + attributesOriginal.RightEyeCenter.Y) / 2;
						// E.g. top 300, eye line at 220, adult: (300-220)*2 = 160.
						double faceHeight = (top - centruPtEyes) * ratioHeight;
						using (var ims = face.Image.ToBitmap())
						{
							// If the face would start above the image, faceHeight shrinks by the
							// overshoot: top 150, faceHeight 180 gives minY -30, so faceHeight
							// becomes 150 and minY 0.
							int minY = (int)Math.Round(top - faceHeight);
							if (minY < 0)
							{
								faceHeight += minY;
								minY = 0;
							}
							int minHairY = 10;

							// The returned distance, less minY, is cut from faceHeight, which
							// moves the face rectangle's top edge down by that amount.
							int dy = FacePositionCalculator.GetDistanceFromTopToHead(ims, new Rectangle(left, minY, faceWidth, (int)Math.Round(faceHeight)), minHairY, 12, new Rectangle(0, 0, ims.Width, ims.Height)) - minY;
							faceHeight -= dy;
						}

						res.FeaturePointsMinX = left;
						// The face top is derived from the bottom and the adjusted height, not
						// from a feature point.
						res.FeaturePointsMinY = top - faceHeight;
						res.FeaturePointsMaxX = right;
						res.FeaturePointsMaxY = top;

						res.OriginalImageWidth = (int)face.Image.Width;
						res.OriginalImageHeight = (int)face.Image.Height;
						res.LeftEyeCenterPoint = LeftEyeCenter;
						res.RightEyeCenterPoint = RightEyeCenter;
						FaceRect = new Rect(left, top - faceHeight, faceWidth, faceHeight);
						FaceCenterY = FaceRect.Y + (faceHeight / 2);
						// Targets are the midpoints of the configured ranges; each candidate's
						// error is its distance from them.
						var faceHeightValue = (FaceHeightMin + FaceHeightMax) / 2;
						var eyesDistanceFromBottomValue = (EyesDistanceFromBottonMin + EyesDistanceFromBottonMax) / 2;
						var crops = new List<CropValues>();
						var lastCrop = new CropValues();
						// Tries every pairing in 0.5 steps, e.g. face heights 30..32 and eye
						// distances 26..28 give 5x5 = 25 candidates. If a Min exceeds its Max, no
						// candidates are made.
						for (double faceHeight2 = FaceHeightMin; faceHeight2 <= FaceHeightMax; faceHeight2 += 0.5)
						{
							for (double eyesDistanceFromBottom = EyesDistanceFromBottonMin; eyesDistanceFromBottom <= EyesDistanceFromBottonMax; eyesDistanceFromBottom += 0.5)
							{
								var c = new CropValues();
								c.FaceHeight = faceHeight2;
								c.FaceHeightError = Math.Abs(faceHeight2 - faceHeightValue);
								c.EyesDistanceFromBottom = eyesDistanceFromBottom;
								c.EyesDistanceFromBottomError = Math.Abs(eyesDistanceFromBottom - eyesDistanceFromBottomValue);

								// Scales the face rectangle up to a full crop, e.g.
								// CropSize.Height 45 and faceHeight2 30 give 1.5, so a 200 px face
								// yields a 300 px high crop and a width of 300/1.286 ≈ 233.
								var proportionHeightCrop = CropSize.Height / faceHeight2;
								var ratioCrop = eyesDistanceFromBottom / CropSize.Height;
								var heightCrop = FaceRect.Height * proportionHeightCrop;
								var widthCrop = (heightCrop) / CropProportion;
								var heightInitialEyesCenter = (LeftEyeCenter.Y + RightEyeCenter.Y) / 2;
								// FaceRect.Y + faceHeight is the face bottom, so this is the eye
								// line's fractional height above it, e.g. 120 px of a 200 px face
								// gives 0.6.
								var difToCenter = ((FaceRect.Y + faceHeight) - heightInitialEyesCenter) / faceHeight;
								var difToCenterH = difToCenter * heightCrop;

								// Shift from a face-centred crop: with ratioCrop 27/45 = 0.6 and
								// difToCenter 0.6 on a 300 px crop, 180 - 180 = 0, so the crop
								// stays centred on the face.
								var starY = ratioCrop * heightCrop - difToCenterH;

								c.CropRect = new Rect(FaceRect.Left + FaceRect.Width / 2 - widthCrop / 2, FaceRect.Top + (FaceRect.Height / 2) - heightCrop / 2 + starY, widthCrop, heightCrop);
								c.CropCenterY = c.CropRect.Y + c.CropRect.Height / 2;
								c.CropCenterError = Math.Abs(c.CropCenterY - FaceCenterY) / CropSize.Height;


								// Keeps only crops strictly inside the image; one touching an edge
								// at 0 or at the full size is dropped. The last candidate is still
								// kept as a fallback.
								if (c.CropRect.Y > 0 && c.CropRect.Y + c.CropRect.Height < face.Image.Height && c.CropRect.X > 0 && c.CropRect.X + c.CropRect.Width < face.Image.Width)
								{
									crops.Add(c);
								}
								//daca nu e primul calc atunci avem o cat de cat
								lastCrop = c;
							}
						}

						// With no in-bounds candidate, the final grid candidate is reported anyway
						// and flagged out of bounds.
						if (crops.Count == 0)
						{
							res.IsCropOutOfBounds = true;
							res.CropRect = lastCrop.CropRect;
							res.UsedFaceHeight = lastCrop.FaceHeight;
							res.UsedEyesDistanceFromBottom = lastCrop.EyesDistanceFromBottom;
						}
						else
						{
							res.IsCropOutOfBounds = false;
							// Lowest GlobalError wins first.
							CropValues cr = crops.OrderBy(c => c.GlobalError).First();
							//Lets make sure that there is some space between the top of the crop and the top of the head
							//If not, let set the first on in the list where CropRect.Y > BiggingHairMaxY but GlobalError is max
							using (var ims = face.Image.ToBitmap())
							{
								Rectangle r2 = new Rectangle((int)cr.CropRect.X, (int)cr.CropRect.Y, (int)cr.CropRect.Width, (int)cr.CropRect.Height);
								var dy = FacePositionCalculator.GetDistanceFromTopToHead(ims, r2, 24, 12);
								if (cr.CropRect.Y > dy)
								{
									// Otherwise falls back to the candidate with the smallest face
									// height, then the smallest eye distance, and flags it if that
									// one fails the same test too.
									cr = crops.OrderBy(c => c.FaceHeight).ThenBy(c => c.EyesDistanceFromBottom).First(); //GlobalError is max here
									r2 = new Rectangle((int)cr.CropRect.X, (int)cr.CropRect.Y, (int)cr.CropRect.Width, (int)cr.CropRect.Height);
									dy = FacePositionCalculator.GetDistanceFromTopToHead(ims, r2, 24, 12);
									if (cr.CropRect.Y > dy)
									{
										res.MaybeIsCropOutOfBounds = true;
									}
								}

								res.CropRect = cr.CropRect;
								res.UsedFaceHeight = cr.FaceHeight;
								res.UsedEyesDistanceFromBottom = cr.EyesDistanceFromBottom;
							}
						}

						try
						{
							// Two squares a tenth of the crop width wide, at the crop's top-left
							// and top-right corners, the right one pulled in by one pixel.
							double width = res.CropRect.Width / 10d;
							var area1 = new Rect(res.CropRect.X, res.CropRect.Y, width, width);
							var area2 = new Rect(res.CropRect.Right - width - 1, res.CropRect.Y, width, width);
							try
							{
								BackgroundAverageSampleArea1 = NormalizeBounds(area1, face.Image.Width, face.Image.Height);
								BackgroundAverageSampleArea2 = NormalizeBounds(area2, face.Image.Width, face.Image.Height);
							}
							catch //the cropped image smaller than background average sample
							{
								// Used when normalising throws, e.g. a crop starting past the
								// image edge; falls back to the image's own top corners.
								BackgroundAverageSampleArea1 = new Rect(0, 0, width, width);
								BackgroundAverageSampleArea2 = new Rect((double)face.Image.Width - width, 0, width, width);
							}
							// Coordinates are floored before the uint cast; any failure in
							// sampling leaves BackgroundAverageColor at its default through the
							// empty catch.
							var image1 = face.Image.Crop((uint)Math.Floor(BackgroundAverageSampleArea1.X), (uint)Math.Floor(BackgroundAverageSampleArea1.Y), (uint)Math.Floor(BackgroundAverageSampleArea1.Width), (uint)Math.Floor(BackgroundAverageSampleArea1.Height));
							var image2 = face.Image.Crop((uint)Math.Floor(BackgroundAverageSampleArea2.X), (uint)Math.Floor(BackgroundAverageSampleArea2.Y), (uint)Math.Floor(BackgroundAverageSampleArea2.Width), (uint)Math.Floor(BackgroundAverageSampleArea2.Height));
							using (var bmp = Utils.MergeImages(new[] { image1.ToBitmap(), image2.ToBitmap() }))
							{
								res.BackgroundAverageColor = Utils.GetAverageColor(bmp);
							}
						}
						catch { }
						try
						{
							using (var bmp = face.Image.ToBitmap())
							{
								// Always uses the lowest-GlobalError candidate, which can differ
								// from res.CropRect after the fallback above. With no candidates,
								// First throws, and LeftRightBackgroundDeltaDifference stays 0.
								var lastCrop2 = crops.OrderBy(c => c.GlobalError).First();
								var cropRect = new Rectangle((int)lastCrop2.CropRect.X, (int)lastCrop2.CropRect.Y, (int)lastCrop2.CropRect.Width, (int)lastCrop2.CropRect.Height);
								var refColor = res.BackgroundAverageColor;
								if (LeftRightBackgroundUniformityPercentage > 0)
								{
									// Integer arithmetic, e.g. 301 * 80 / 100 = 240.
									cropRect.Height = Convert.ToInt32((cropRect.Height * LeftRightBackgroundUniformityPercentage) / 100);
								}
								res.LeftRightBackgroundDeltaDifference = BackgroundUniformityCalculator.GetBackgroundUniformity(bmp, cropRect, System.Drawing.Color.FromArgb(refColor.A, refColor.R, refColor.G, refColor.B), LeftRightBackgroundUniformityTolerance);
							}
						}
						catch { }
					}
				}
			}
			catch (Exception)
			{
				// Any exception while building the result marks it InternalError, keeping whatever
				// fields were already filled.
				res.TaskStatus = BiometricStatus.InternalError;
			}
			finally
			{
				if (TaskDone != null)
				{

					TaskDone.Invoke(this, new TaskDoneEventArgs(res));
				}
			}
		}

		#endregion

		/// <summary>
		/// One grid candidate from the crop search, with its deviations from the target values.
		/// </summary>
		internal class CropValues
		{
			public double CropCenterError { get; set; }

			public double CropCenterY { get; set; }

			public Rect CropRect { get; set; }

			public double EyesDistanceFromBottom { get; set; }

			public double EyesDistanceFromBottomError { get; set; }

			public double FaceHeight { get; set; }

			public double FaceHeightError { get; set; }

			/// <summary>
			/// Sums only the centre and face-height errors; EyesDistanceFromBottomError plays no
			/// part in ranking.
			/// </summary>
			public double GlobalError
			{
				get
				{
					return 1 * CropCenterError + 1 * FaceHeightError;
				}
			}
		}
	}
}
