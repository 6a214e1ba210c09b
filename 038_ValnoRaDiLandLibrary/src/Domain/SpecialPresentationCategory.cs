/*
 * Special presentation categories, each tagged through StringValue with a string key, and most
 * keys are S_Config_CategoryName_ plus a name. Values are explicit and sparse, so a new member
 * needs an unused number. None is 0 and therefore the default.
 */
using ValnoRa.Base.ComponentModel;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.Library.Domain
{
	/// <summary>
	/// Possible special categories of <see cref="DL_PresentationCategory"/>
	/// </summary>
	public enum SpecialPresentationCategory
	{
		[StringValue("S_Config_CategoryName_None")]
		None = 0,

		[StringValue("S_Config_CategoryName_Prints")]
		Prints = 1,

		[StringValue("S_Config_CategoryName_PassportPhotos")]
		PassportPhotos = 2,
		[StringValue("S_Config_CategoryName_PhotoBooks")]
		PhotoBooks = 3,

		[StringValue("S_Config_CategoryName_MultiPhotos")]
		MultiPhotos = 4,
		/// <summary>
		/// The name part of a key need not match the member: Gadgets uses Gadget, and LocalPrinter
		/// below uses LocalPrints.
		/// </summary>
		[StringValue("S_Config_CategoryName_Gadget")]
		Gadgets = 5,

		[StringValue("S_Config_CategoryName_PrintWithBorders")]
		PrintWithBorders = 6,

		/// <summary>
		/// The key here is the bare string PhotoAlbum, without the S_Config_CategoryName_ prefix.
		/// </summary>
		[StringValue("PhotoAlbum")]
		PhotoAlbums = 7,

		[StringValue("S_Config_CategoryName_LocalPrints")]
		LocalPrinter = 8,

		[StringValue("S_Config_CategoryName_WidePhotos")]
		WidePhotos = 9,

		[StringValue("S_Config_CategoryName_LargePrints")]
		LargePrints = 10,

		[StringValue("S_Config_CategoryName_Frames")]
		Frames = 11,

		[StringValue("S_Config_CategoryName_Canvases")]
		Canvases = 12,

		[StringValue("S_Config_CategoryName_Calendars")]
		Calendars = 13,

		[StringValue("S_Config_CategoryName_WallCalendars")]
		WallCalendars = 14,
		[StringValue("S_Config_CategoryName_DesktopCalendars")]
		DesktopCalendars = 15,

		[StringValue("S_Config_CategoryName_GreetingCards")]
		GreetingCards = 16,

		[StringValue("S_Config_CategoryName_SingleSideCards")]
		SingleSideCards = 17,

		[StringValue("S_Config_CategoryName_DoubleSideCards")]
		DoubleSidedCards = 18,

		[StringValue("S_Config_CategoryName_FoldedCards")]
		FoldedCards = 19,

		[StringValue("S_Config_CategoryName_Collages")]
		Collages = 20,

		[StringValue("S_Config_CategoryName_Posters")]
		Posters = 21,

		[StringValue("S_Config_CategoryName_DoubleSidedPrints")]
		DoubleSidedPrints = 22,

		[StringValue("S_Config_CategoryName_SLWholesaleLab")]
		SLWholesaleLab = 23,

		/// <summary>
		/// After 24 the numbers jump to 30, leaving 25 to 29 unused.
		/// </summary>
		[StringValue("S_Config_CategoryName_BioPassportPhotos")]
		BioPassportPhotos = 24,

		[StringValue("S_Config_CategoryName_PackagePrints")]
		PackagePrints = 30,

		[StringValue("S_Config_CategoryName_PanoramicCollages")]
		PanoramicCollages = 31,

		/// <summary>
		/// The IDPhotoCards group occupies 40 to 43, which leaves 32 to 39 unused.
		/// </summary>
		[StringValue("S_Config_CategoryName_IDPhotoCards")]
		IDPhotoCards = 40,

		[StringValue("S_Config_CategoryName_IDPhotoCards_Prints")]
		IDPhotoCardsPrints = 41,

		[StringValue("S_Config_CategoryName_IDPhotoCards_PrintsWithFrames")]
		IDPhotoCardsFrames = 42,

		[StringValue("S_Config_CategoryName_IDPhotoCards_Graphics")]
		IDPhotoCardsGraphics = 43,

		/// <summary>
		/// The values 50 and 51 start another group, and RetroPrints sits alone at 60.
		/// </summary>
		[StringValue("S_Config_CategoryName_GiftBoxes")]
		GiftBoxes = 50,

		[StringValue("S_Config_CategoryName_PhotoGrids")]
		PhotoGrids = 51,

		[StringValue("S_Config_CategoryName_RetroPrints")]
		RetroPrints = 60,
	}
}
