/*
 * Four draw modes numbered 0 to 3, and NONE is the default.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Alvovex
{
	public enum ALVOVEX_DRAW_MODE
	{
		ALVOVEX_DRAW_MODE_NONE,
		ALVOVEX_DRAW_MODE_IMAGE,
		ALVOVEX_DRAW_MODE_CONTOUR,
		ALVOVEX_DRAW_MODE_ALL,
	}
}
