/*
 * Plain data holder for one display, serialized as XML attributes: its position and size, grid
 * rows and columns, the slideshow code and interval, and several flags. Only some properties carry
 * DomainField metadata, and their headers are literal texts rather than resource keys like those
 * used in the signage classes.
 */
using System;
using System.Xml.Serialization;

namespace ValnoRa.DiLand.Library.Domain
{
	public class Display
	{
		[XmlAttribute]
		[DomainField("Colonne", DomainFieldType.Integer)]
		public Int32 Columns { get; set; }

		[XmlAttribute]
		public String DisplayId { get; set; }

		[XmlAttribute]
		public Int32 Height { get; set; }

		[XmlAttribute]
		[DomainField("Codice slideshow", DomainFieldType.String)]
		public String SlideshowCode { get; set; }

		[XmlAttribute]
		[DomainField("Intervallo (in secondi)", DomainFieldType.Integer)]
		public Int32 Interval { get; set; }

		[XmlAttribute]
		[DomainField("Attivo", DomainFieldType.Boolean)]
		public Boolean IsActive { get; set; }

		[XmlAttribute]
		public Boolean IsHidden { get; set; }

		[XmlAttribute]
		public Boolean IsPrimary { get; set; }

		[XmlAttribute]
		public Int32 Left { get; set; }

		[XmlAttribute]
		[DomainField("Righe", DomainFieldType.Integer)]
		public Int32 Rows { get; set; }

		[XmlAttribute]
		public Boolean SupportsOrderCreation { get; set; }

		[XmlAttribute]
		public Int32 Top { get; set; }

		[XmlAttribute]
		public Int32 VisualIdentification { get; set; }

		[XmlAttribute]
		public Int32 Width { get; set; }
	}
}
