/*
 * Lists camera, scanner and video device kinds plus an Unspecified value.
 */
namespace ValnoRa.DiLand
{
	public enum DeviceType
	{
		Camera,
		Scanner,
		Video,
		Unspecified
	}
}
