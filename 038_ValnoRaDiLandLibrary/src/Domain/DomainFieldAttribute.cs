/*
 * Attribute that marks a property as a domain field. It carries a header key, an optional help
 * message and a field type, and only the constructors can set these three. The remaining flags and
 * strings are optional named settings for code that reads the attribute. AlviVik starts true and
 * the other boolean flags start false.
 */
using System;

namespace ValnoRa.DiLand.Library.Domain
{
	[AttributeUsage(AttributeTargets.Property)]
	public class DomainFieldAttribute : Attribute
	{
		public DomainFieldAttribute(string header, DomainFieldType fieldType)
		{
			Header = header;
			FieldType = fieldType;
			// Every field counts as AlviVik unless the flag is cleared explicitly.
			AlviVik = true;
		}

		/// <summary>
		/// Same as the two-argument form plus a help message; the other constructor leaves
		/// HelpMessage null.
		/// </summary>
		public DomainFieldAttribute(string header, string helpMessage, DomainFieldType fieldType)
		{
			Header = header;
			HelpMessage = helpMessage;
			FieldType = fieldType;
			AlviVik = true;
		}

		public bool Bio { get; set; }

		public bool SelvaLorOnly { get; set; }

		public bool CreativeDesign { get; set; }

		public bool DiLandOnly { get; set; }

		public string DisplayDefaultValue { get; set; }

		public bool IxvonoOnly { get; set; }

		public string FeatureName { get; set; }

		public DomainFieldType FieldType { get; private set; }

		public string Header { get; private set; }

		public string HelpMessage { get; private set; }

		public bool HiddenInKisCube { get; set; }

		public bool HiddenInSnapLabPlus { get; set; }

		public bool AlviVik { get; set; }

		public string ImplementationDate { get; set; }

		public bool KisOnly { get; set; }

		public bool Mandatory { get; set; }

		public bool LanrenexMatic { get; set; }

		public bool RequiresReboot { get; set; }

		public bool QualanexOnly { get; set; }

		public bool SLProOnly { get; set; }

		public bool Unique { get; set; }
	}
}
