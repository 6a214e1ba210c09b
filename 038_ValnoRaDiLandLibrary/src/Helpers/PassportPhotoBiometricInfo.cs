/*
 * A mutable value type of nine doubles that pairs the face and eye measurements with their Max
 * limits and the overall width and height.
 */
namespace ValnoRa.DiLand.Library.Helpers {
	public struct PassportPhotoBiometricInfo {
		public double EyesToBottomDistance;
		public double FaceHeight;
		public double FacePositionFromTop;
		public double FaceWidth;
		public double Height;
		public double MaxEyesToBottomDistance;
		public double MaxFaceHeight;
		public double MaxFaceWidth;
		public double Width;
	}
}
