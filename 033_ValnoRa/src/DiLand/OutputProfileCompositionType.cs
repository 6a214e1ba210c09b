/*
 * Enumerates eight composition types, from Client to SeparateTextAndImage.
 */
namespace ValnoRa.DiLand
{
	public enum OutputProfileCompositionType
	{
		Client,
		Mixed,
		Server,
		All,
		ClassicCalendar,
		ComplexCalendar,
		Postcard,
		SeparateTextAndImage
	}
}
