/*
 * Declares a set of named options with no logic; the only behaviour here is the numbering C# gives
 * its members.
 */
namespace SDK_HP
{
	/// <summary>
	/// No Flags attribute, so each value is a single option, not a combinable bit mask.
	/// </summary>
	public enum Caps
	{
		/// <summary>
		/// As the first member with no explicit value, Cutter is 0, which is also default(Caps).
		/// </summary>
		Cutter,
		MediaTypeInPrintModeRequired,
		MediaTypeInPrintModeOptional,
		MediaTypeInPrintModeUnsupported,
		DryTime,
		InkVolume,
		RGBColorModeGrayscaleComposite,
		RGBColorModeGrayscaleBlackAndGrayInkOnly,
		RGBColorModeBlackAndWhite,
		RGBColorManagementDeviceRGB,
		RGBColorManagementSRGB,
		RGBColorManagementAdobeRGB,
		MarginTypeNoMargins,
		MarginTypeSmall,
		MarginTypeExtended,
		MarginTypeUserDefined,
		MarginLayoutMethodIncluded,
		MarginLayoutMethodAutofit,
		MarginLayoutMethodCrop,
		AccountingInfo,
		UnknownPageHeight,
		PrintAreaModeInkedArea,
		Comments,
		JobSourceInfo,
		Copies,
		CMYKSwColorTransformation,
		ExtraPasses,
		GlossEnhancer,
		EconoMode,
		CustomMediaTypes,
		DifferentPageDimensions,
		MediaTypeSendCommandSelection,
		UnInkLimitedNative,
		ExtendedPM,
		ContoneCMYKPathRegular,
		/// <summary>
		/// Values rise by one in declaration order, so this last of 36 members is 35; inserting or
		/// reordering members shifts every later value.
		/// </summary>
		ContoneCMYKPathCMYKToRGBTransform
	}
}
