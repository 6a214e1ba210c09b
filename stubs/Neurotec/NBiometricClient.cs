// Stand-in for Neurotec's NBiometricClient (a biometric engine, not to be had): it keeps the
// settings made on it and ends every task as not activated, as no licence is ever granted.
using System;
using System.Threading.Tasks;

namespace Neurotec.Biometrics.Client
{
	public class NBiometricClient : IDisposable
	{
		public NBiometricType BiometricTypes { get; set; }
		public bool UseDeviceManager { get; set; }
		public bool FacesCheckIcaoCompliance { get; set; }
		public bool FacesCreateThumbnailImage { get; set; }
		public bool FacesDetectAllFeaturePoints { get; set; }
		public bool FacesDetectBaseFeaturePoints { get; set; }
		public bool FacesDetectProperties { get; set; }
		public bool FacesDetermineAge { get; set; }
		public bool FacesDetermineGender { get; set; }
		public float FacesMaximalRoll { get; set; }
		public float FacesMaximalYaw { get; set; }
		public byte FacesQualityThreshold { get; set; }
		public bool FacesRecognizeEmotion { get; set; }
		public bool FacesRecognizeExpression { get; set; }
		public int FacesTokenImageWidth { get; set; }

		public void Initialize()
		{
		}

		public void SetProperty(string name, object value)
		{
		}

		public NBiometricTask CreateTask(NBiometricOperations operations, NSubject subject)
		{
			return new NBiometricTask();
		}

		public IAsyncResult BeginPerformTask(NBiometricTask task, AsyncCallback callback, object state)
		{
			task.Status = NBiometricStatus.OperationNotActivated;
			var result = Task.Factory.StartNew(s => task, state);
			if (callback != null)
			{
				result.ContinueWith(t => callback(t));
			}
			return result;
		}

		public NBiometricTask EndPerformTask(IAsyncResult result)
		{
			return ((Task<NBiometricTask>)result).Result;
		}

		public void Dispose()
		{
		}
	}
}
