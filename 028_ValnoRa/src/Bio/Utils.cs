namespace ValnoRa.Bio
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;
	using Neurotec.Biometrics;
	using Neurotec.Biometrics.Client;
	using Neurotec.Licensing;		

	#region Enums

	/// <summary>
	/// Values match the engine's gender codes, since GetGender converts by casting the number.
	/// </summary>
	public enum Gender
	{
		Unspecified,Male,Female,Unknown=255

	}

    /// <summary>
    /// Flag values mirror the engine's property bits; GetProperties casts one bit at a time, so an
    /// unmatched bit yields an unnamed value.
    /// </summary>
    public enum FaceProperties
    {
		/// <summary>
		/// Face object's property values were not set.
		/// </summary>
		NotSpecified=0x00000000,

		/// <summary>
		/// Face object's property values were set.
		/// </summary>
		Specified=0x00000001,
        
		/// <summary>
		/// The face is wearing glasses.
		/// </summary>
		Glasses=0x00000002,
        
		/// <summary>
		/// The face has moustache.
		/// </summary>
        Moustache=0x00000004,

		/// <summary>
		/// The face has a beard.
		/// </summary>
        Beard=0x00000008,
        
		/// <summary>
		/// The teeth of the face are visible.
		/// </summary>
		TeethVisible=0x00000010,

		/// <summary>
		/// The face is blinking.
		/// </summary>
        Blink=0x00000020,
        
		/// <summary>
		/// The face's jaw is open.
		/// </summary>
		MouthOpen=0x00000040,
        
		/// <summary>
		/// One of both eyes of the person depicted on the face is covered with a patch.
		/// This value indicates that the left eye of the depicted person is covered (the eye is not visible).
		/// </summary>
        LeftEyePatch=0x00000080,
        
		/// <summary>
		/// One of both eyes of the person depicted on the face is covered with a patch.
		/// This value indicates that the right eye of the depicted person is covered.
		/// </summary>
        RightEyePatch=0x00000100,
        
		/// <summary>
		/// Both eyes of the person depicted on the face are covered with a patch.
		/// </summary>
		BothEyePatch=0x00000200,

		/// <summary>
		/// The face is wearing sun glasses that hide eyes from view.
		/// </summary>
		DarkGlasses=0x00000400,
        
		/// <summary>
		/// Some kind of condition was preset during image capturing that may distort facial properties.
		/// </summary>
        DistortingCondition=0x00000800,

		/// <summary>
		/// The face in hat.
		/// </summary>
        Hat=0x01000000,

		/// <summary>
		/// The face in scarf.
		/// </summary>
        Scarf=0x02000000,

		/// <summary>
		/// The hair or hat fully covers at least on ear.
		/// </summary>
        NoEar=0x04000000

    }

	#endregion
	#region Enums

    /// <summary>
    /// Numbering must match the engine's expression codes because conversion is a plain integer
    /// cast.
    /// </summary>
    public enum FaceExpression
    {
        Unspecified,
        Neutral,
        Smile,
        SmileOpenedJaw,
        RaisedBrows,
        EyesAway,
        Squinting,
        Frowning,
        Unknown=65535

    }
	#endregion
	#region Enums
    /// <summary>
    /// Result of the image verification.
    /// </summary>
	/// <seealso cref="NBiometricStatus"/>
    public enum BiometricStatus
    {
		///<summary>The operation is not finished.</summary>
		None = 0,

		///<summary>The operation completed successfully.</summary>
		Ok = 1,
		
		///<summary>The operation was canceled.</summary>
		Canceled = 2,
		
		///<summary>The operation time expired.</summary>
		Timeout = 3,

		
		///<summary>Indicates that a capture device was specified (with attribute SourceId), but it is not connected.</summary>
		SourceMissing = 9,
		
		///<summary>The capture device requires cleaning.</summary>
		CleaningNeeded = 10,

		
		///<summary>
		///The object sequence wasn't removed from the capture device
		///<para>Should be detected by the remove callback function.</para>
		///</summary>
		ObjectsNotRemoved = 20,
		
		///<summary><para>An object (for example, a fingerprint) is missing in the biometric sample. A reliable recognition is not possible.</para>
		///<para>Example: some fingers missing in a touch print capture (due to finger injury or wrong capture)</para></summary>
		ObjectMissing = 21,

		///<summary>No recognizable objects were found in the biometric sample (no fingers, no irises and so on).</summary>
		ObjectNotFound = 22,
		
		///<summary>The biometric sample contains not enough recognizable objects for reliable recognition (only 1 finger for example).</summary>
		TooFewObjects = 23,
		
		///<summary>The biometric sample contains too many recognizable objects (for clear objects separation).</summary>
		TooManyObjects = 24,
		
		///<summary>Segmentation failed due to wrong objects sequence in the biometric sample captured (fingers order for example).</summary>
		BadObjectSequence = 25,

		///<summary>A spoof image (non live sample) was detected.</summary>
		SpoofDetected = 30,

		///<summary>A flaw with the biometric sample that was captured.<para>Sample segmentation also failed.</para></summary>
		BadObject = 40,
		
		///<summary>The biometric sample cannot be used because the input image dynamic range is unacceptable.</summary>
		BadDynamicRange = 41,
		
		///<summary>The biometric sample has bad exposure.</summary>
		BadExposure = 42,
		
		///<summary>The biometric sample has bad sharpness.</summary>
		BadSharpness = 43,
		
		///<summary>The image has too few visible features to allow reliable location or classification of the region.</summary>
		TooFewFeatures = 49,
		
		///<summary>The image is too soft.</summary>
		TooSoft = 51,
		
		///<summary>The image is too hard.</summary>
		TooHard = 52,

		///<summary>The position of the object in the image is not correct.</summary>
		BadPosition = 60,
		
		///<summary>The object in image is positioned too far to the north.<para>Object does not completely fit into the frame.</para></summary>
		TooNorth = 61,
		
		///<summary>The object in image is positioned too far to the east.<para>Object does not completely fit into the frame.</para></summary>
		TooEast = 62,
		
		///<summary>The object in image is positioned too far to the south.<para>Object does not completely fit into the frame.</para></summary>
		TooSouth = 63,
		
		///<summary>The object in image is positioned too far to the west.<para>Object does not completely fit into the frame.</para></summary>
		TooWest = 64,

		///<summary>The object is located too close to the camera causing distorted proportions between its parts.</summary>
		TooClose = 65,

		///<summary>The object is located too far from the camera causing distorted proportions between its parts.</summary>
		TooFar = 66,

		///<summary>The motion speed of the object is not correct.</summary>
		BadSpeed = 70,
		
		///<summary>The motion speed of the object under capture is too slow.</summary>
		TooSlow = 71,
		
		///<summary>The motion speed of the object under capture is too high.</summary>
		TooFast = 72,

		
		///<summary>The size of the object is not correct.</summary>
		BadSize = 80,
		
		///<summary>The size of the object is too small.</summary>
		TooShort = 81,
		
		///<summary>The size of the object is too big.</summary>
		TooLong = 82,
		
		///<summary>The size of the object is too small.</summary>
		TooNarrow = 83,

		
		///<summary>The size of the object is too big.</summary>
		TooWide = 84,
		
		///<summary>Skewness of the biometric sample image is unacceptable.</summary>
		TooSkewed = 91,
		
		///<summary>The objects on the image were detected in wrong order.</summary>
		WrongDirection = 92,
		
		///<summary>The body part on the image looks like a part from the wrong body (left hand on the place of the right one for example).</summary>
		WrongHand = 93,

		///<summary>Too few samples to create template.</summary>
		TooFewSamples = 100,
		
		///<summary>The samples are incompatible.</summary>
		IncompatibleSamples = 101,

		///<summary>Source was specified, but the some of its data are missing.</summary>
		SourceNotFound = 501,
		
		///<summary>The capture device is incompatible with the current software/component version or with the capture device driver.</summary>
		IncompatibleSource = 502,


		///<summary>A biometric object with a specified Id is not found. Could not modify object unexisting object.</summary>
		IdNotFound = 601,
		
		///<summary>A biometric object with a specified Id already exists, when adding a biometric object.</summary>
		DuplicateId = 602,

		///<summary>No matches to a template in a database or in a list.</summary>
		MatchNotFound = 610,
		
		///<summary>Two or more biometric objects in the database have the same data.</summary>
		DuplicateFound = 611,
		
		///<summary>Two or more biometric objects in the database have the same data that do not allow their unambiguous recognition.</summary>
		Conflict = 612,


		///<summary>Bad combination of biometric operation flags in a task.</summary>
		InvalidOperations = 900,
		
		///<summary>An invalid ID in a request.</summary>
		InvalidId = 901,
		
		///<summary>Unsupported query.</summary>
		InvalidQuery = 902,
		
		///<summary>An invalid property value.</summary>
		InvalidPropertyValue = 903,
		
		///<summary>An invalid field value.</summary>
		InvalidFieldValue = 904,
		
		///<summary>Sample resolution is less than minimal or greater than maximal supported.</summary>
		InvalidSampleResolution = 905,


		///<summary>Requested operation is not supported by the biometric engine or the driver in use.</summary>
		OperationNotSupported = 990,
		
		///<summary>Requested operation is not activated.</summary>
		OperationNotActivated = 991,


		///<summary>A fatal error occurred in the capture device.</summary>
		SourceError = 996,
		
		///<summary>A fatal error occurred while capturing the biometric sample.</summary>
		CaptureError = 997,
		
		///<summary>A fatal error (Timeout, etc.) occurred while performing a remote operation and connection cannot be recovered.</summary>
		CommunicationError = 998,
		
		///<summary>An internal fatal error occurred.</summary>
		InternalError = 999
}
	#endregion
	/// <summary>
	/// Conversion and image helpers; the enum converters rely on equal numeric values and do no
	/// range checks.
	/// </summary>
	public static class Utils
	{
		#region Extensions
		/// <summary>
		/// Any code without a matching member passes through as an unnamed Gender value.
		/// </summary>
		public static Gender GetGender(NGender g){ int i = (int)g; return (Gender)i; }
		public static FaceProperties GetProperties(NLProperties g){ int i=(int)g; return (FaceProperties)i; }
		public static BiometricStatus GetBiometricStatus(NBiometricStatus g){int i =(int)g; return (BiometricStatus)i;}
		public static FaceExpression GetFaceExpression(NLExpression g){int i=(int)g;return (FaceExpression)i;}
		/// <summary>
		/// Averages a bitmap by drawing it into a single pixel with bicubic scaling, so the result
		/// is a filtered mean rather than an exact arithmetic one. Alpha is dropped.
		/// </summary>
		public static System.Windows.Media.Color GetAverageColor(Bitmap orig)
		{
			using(Bitmap bitmap = new Bitmap(1, 1))
			using(Graphics graph = Graphics.FromImage(bitmap))
			{
				graph.InterpolationMode =  System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
				graph.DrawImage(orig, new Rectangle(0, 0, 1, 1));
				System.Drawing.Color b = bitmap.GetPixel(0, 0);
				System.Windows.Media.Color a = System.Windows.Media.Color.FromRgb(b.R, b.G, b.B);
				return a;
			}
		}
		/// <summary>
		/// Places images left to right; width is the sum of widths and height the tallest, so
		/// shorter images leave transparent space below that is included in the average.
		/// </summary>
		public static Bitmap MergeImages(IEnumerable<Bitmap> images)
		{
			// Materialises the sequence once, since it is enumerated twice.
			var list = images as IList<Bitmap> ?? images.ToList();
			int width = 0;
			int height = 0;
			foreach (var image in list)
			{
				width += image.Width;
				height = image.Height > height ? image.Height : height;
			}
			// Throws if the total width or the height is zero, e.g. for an empty sequence or
			// zero-size samples; the caller owns and must dispose the result.
			Bitmap resultBitmap = new Bitmap(width, height);
			using (Graphics g = Graphics.FromImage(resultBitmap))
			{
				int offset = 0;
				foreach (var image in list)
				{
					g.DrawImage(image, offset, 0);
					offset += image.Width;
				}
				return resultBitmap;    
			}
		}
		#endregion
	}
}
