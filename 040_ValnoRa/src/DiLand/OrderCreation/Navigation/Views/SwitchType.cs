/*
 * Names the editing tool to switch to: edit, crop, effects, tilt, red eye, or texts.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public enum SwitchType
	{
		Edit,
		Crop,
		Effects,
		Tilt,
		RedEye,
		Texts
	}
}
