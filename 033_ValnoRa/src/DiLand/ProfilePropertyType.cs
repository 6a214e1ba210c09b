/*
 * Lists twenty profile property kinds, from Boolean through RotationType, including editor-style
 * kinds like PrinterName.
 */
using System;

namespace ValnoRa.DiLand
{
	public enum ProfilePropertyType
	{
		Boolean,
		Integer,
		String,
		Password,
		PrinterName,
		Folder,
		ComboBox,
		FileName,
		FolderTemplate,
		BoolType,
		Int,
		IntType,
		Directory,
		Combo,
		ChoiceCombo,
		Text,
		StringList,
		PaperSize,
		PathPattern,
		RotationType
	}
}
