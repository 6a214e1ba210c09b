/*
 * Holds one print format of the output profile: a format code plus height and width bounds in
 * millimetres. Fixed-size constructors copy one height and one width into both bounds, while the
 * range constructor marks the channel variable. Album-type formats get one default paper type, the
 * PhotoAlbum channel cannot produce products, and every channel reports itself as unavailable and
 * hidden from product selection.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio
{
  [MapInheritance(MapInheritanceType.OwnTable)]
  public class CalmelioOutputProfileChannel : OutputProfileChannel
  {
    public CalmelioOutputProfileChannel(Session session)
      : base(session)
    {
    }

    /// <summary>
    /// Example: ("7.5x10", 75, 100) sets height 75 to 75 mm and width 100 to 100 mm, not variable.
    /// </summary>
    public CalmelioOutputProfileChannel(Session session, string format, double heightInMm, double widthInMm)
      : this(session, format, false, heightInMm, heightInMm, widthInMm, widthInMm)
    {
    }

    /// <summary>
    /// Example: ("10x00", 100, 100, 100, 150) fixes height at 100 mm and lets width run from 100 to
    /// 150 mm, with IsVariable true.
    /// </summary>
    public CalmelioOutputProfileChannel(Session session, string format, double minHeightInMm, double maxHeightInMm, double minWidthInMm, double maxWidthInMm)
      : this(session, format, true, minHeightInMm, maxHeightInMm, minWidthInMm, maxWidthInMm)
    {
    }

    public CalmelioOutputProfileChannel(Session session, string format, bool isVariable, double minHeightInMm, double maxHeightInMm, double minWidthInMm, double maxWidthInMm)
      : base(session)
    {
      Format = format;
      IsVariable = isVariable;
      MinHeightInMm = minHeightInMm;
      MaxHeightInMm = maxHeightInMm;
      MinWidthInMm = minWidthInMm;
      MaxWidthInMm = maxWidthInMm;
    }

    [Exportable]
    [NonPersistent]
    [DomainField("S_Config_OutputProfileChannels_CalmeLio_Format", DomainFieldType.String)]
    public string Format
    {
      get { return GetCustomPropertyValue<string>("Format", null); }
      set { SetCustomPropertyValue<string>("Format", value); }
    }

    private bool IsPhotoAlbum
    {
      // Tests the channel Name, while GetPaperTypes tests Format; the profile creates both album
      // channels with matching name and format.
      get { return Name.Equals("PhotoAlbum", StringComparison.OrdinalIgnoreCase); }
    }

    public override bool CanGenerateProductFromThisChannel()
    {
      return !IsPhotoAlbum;
    }

    public override string GetCustomFields()
    {
      return "Format";
    }

    public override ICollection<PaperType> GetPaperTypes()
    {
		// A Format of "PhotoAlbum" or "EasyPrint", in any letter case, yields a single default
		// paper type; every other format offers glossy and matte.
		string[] albums = new string[]{"PhotoAlbum", "EasyPrint"};

		foreach(var album in albums)
			if (Format.Equals(album, StringComparison.OrdinalIgnoreCase))
				return new PaperType[] { default(PaperType) };

      return new PaperType[] 
      {
        PaperType.Glossy,
        PaperType.Matte
      };
    }

    public override bool IsAvailable()
    {
      return false;
    }

    public override bool IsVisibleInProductSelection()
    {
      return false;
    }

    protected override void AddValidationErrors(Action<string> add)
    {
      base.AddValidationErrors(add);

      // Format is required because GetPaperTypes compares it directly.
      if (String.IsNullOrEmpty(Format))
        add("Il formato è obbligatorio.");
    }
  }
}
