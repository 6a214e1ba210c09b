/*
 * Attribute that marks a property for export and import and adjusts how. By default domain objects
 * go out as links, collections merge on import, existing values are overwritten and Comparable is
 * false.
 */
using System;
using ValnoRa.DiLand.Library.Jobs;

namespace ValnoRa.DiLand.Library.Domain
{
	[AttributeUsage(AttributeTargets.Property)]
	public class ExportableAttribute : Attribute
	{
		public ExportableAttribute()
		{
			this.DomainObjectExportationMode = DomainObjectExportationMode.AsLink;
			this.Comparable = false;
			this.ImportStrategy = CollectionImportStrategy.Merge;
			this.Overwrite = true;
			this.NullValue = null;
		}

		public bool Comparable { get; set; }

		public DomainObjectExportationMode DomainObjectExportationMode { get; set; }

		/// <summary>
		/// Left null by the constructor; DigitalSignageWebPage.MhtFile sets it to Resources.
		/// </summary>
		public string FileInFolder { get; set; }

		public CollectionImportStrategy ImportStrategy { get; set; }

		public string NullValue { get; set; }

		public bool Overwrite { get; set; }
	}
}
