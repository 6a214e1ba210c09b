/*
 * Five template image variants, from Full through Standard.
 */
namespace ValnoRa.DiLand
{
	public enum TemplateImageType
	{
		Full,
		Tiny,
		Thumb,
		Reduced,
		Standard
	}
}
