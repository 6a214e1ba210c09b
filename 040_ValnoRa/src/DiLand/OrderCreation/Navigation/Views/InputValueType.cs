/*
 * Gives the input field kind: single-line text, password, or multiline text.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
	public enum InputValueType
	{
		Text,
		Password,
		Multiline
	}
}
