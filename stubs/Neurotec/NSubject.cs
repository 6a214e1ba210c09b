// Stand-in for Neurotec's biometric data types (a biometric engine, not to be had): a subject, its
// faces and the attributes the engine would fill in; the stand-in engine never fills them.
using System;
using System.Collections.Generic;
using System.Drawing;
using Neurotec.Images;

namespace Neurotec.Biometrics
{
	public class NSubject : IDisposable
	{
		public List<NFace> Faces { get; } = new List<NFace>();

		public void Dispose()
		{
		}
	}

	public class NFace
	{
		public string FileName { get; set; }
		public NImage Image { get; set; }
		public List<NLAttributes> Objects { get; } = new List<NLAttributes>();
	}

	public class NBiometricTask
	{
		public NBiometricStatus Status { get; set; }
		public Exception Error { get; set; }
	}

	public struct NLFeaturePoint
	{
		public ushort X { get; set; }
		public ushort Y { get; set; }
	}

	public class NLAttributes
	{
		public int Age { get; set; }
		public int BackgroundUniformity { get; set; }
		public int BlinkConfidence { get; set; }
		public Rectangle BoundingRect { get; set; }
		public int DarkGlassesConfidence { get; set; }
		public int EmotionAngerConfidence { get; set; }
		public int EmotionDisgustConfidence { get; set; }
		public int EmotionFearConfidence { get; set; }
		public int EmotionHappinessConfidence { get; set; }
		public int EmotionNeutralConfidence { get; set; }
		public int EmotionSadnessConfidence { get; set; }
		public int EmotionSurpriseConfidence { get; set; }
		public NLExpression Expression { get; set; }
		public List<NLFeaturePoint> FeaturePoints { get; } = new List<NLFeaturePoint>();
		public NGender Gender { get; set; }
		public int GlassesConfidence { get; set; }
		public int GrayscaleDensity { get; set; }
		public NIcaoWarnings IcaoWarnings { get; set; }
		public NLFeaturePoint LeftEyeCenter { get; set; }
		public NLFeaturePoint MouthCenter { get; set; }
		public int MouthOpenConfidence { get; set; }
		public float Pitch { get; set; }
		public NLProperties Properties { get; set; }
		public int Quality { get; set; }
		public NLFeaturePoint RightEyeCenter { get; set; }
		public float Roll { get; set; }
		public float Sharpness { get; set; }
		public float Yaw { get; set; }
	}

	public enum NBiometricStatus
	{
		None = 0,
		Ok = 1,
		OperationNotActivated = 991
	}

	public enum NBiometricType
	{
		Face = 2
	}

	[Flags]
	public enum NBiometricOperations
	{
		CreateTemplate = 1,
		Segment = 2,
		AssessQuality = 4
	}

	public enum NGender
	{
	}

	public enum NLExpression
	{
	}

	[Flags]
	public enum NLProperties
	{
		NotSpecified = 0
	}

	[Flags]
	public enum NIcaoWarnings
	{
		None = 0
	}
}
