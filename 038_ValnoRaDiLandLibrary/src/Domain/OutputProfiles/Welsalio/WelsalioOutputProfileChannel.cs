/*
 * Output channel with a fixed print size. It holds two custom settings that the Welsalio process
 * job reads. ProducesWhite decides whether a white-layer PDF is queued for an order line, and
 * RotationAngle turns the merged image that is built for products with MergeAllPages.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Welsalio {
  using System;
  using DevExpress.Xpo;

  /// <summary>
  /// Channel of the Welsalio profile with a fixed size, plus flags for the white layer and a rotation
  /// of the merged image.
  /// </summary>
  [MapInheritance(MapInheritanceType.OwnTable)]
  public class WelsalioOutputProfileChannel : OutputProfileChannel {

    public WelsalioOutputProfileChannel(Session session)
      : base(session) {
    }

    /// <summary>
    /// Min and max are set to the same value with IsVariable false, so the size cannot vary. For
    /// example, (session, 100, 100) yields exactly 100 × 100 mm.
    /// </summary>
    public WelsalioOutputProfileChannel(Session session, double heightInMm, double widthInMm)
      : base(session) {
      IsVariable = false;
      MinHeightInMm = heightInMm;
      MaxHeightInMm = heightInMm;
      MinWidthInMm = widthInMm;
      MaxWidthInMm = widthInMm;
    }

    [Exportable(Overwrite = false)]
    [DomainField("White", DomainFieldType.Boolean)]
    [NonPersistent]
    public bool ProducesWhite {
      get { return GetCustomPropertyValue("ProducesWhite", false); }
      set { SetCustomPropertyValue("ProducesWhite", value); }
    }

    /// <summary>
    /// BuildOnePage acts only on 90, 180 and 270. Any other value, including 0, 360 or negatives,
    /// leaves the merged image unrotated. The single-page path ignores this value.
    /// </summary>
    [DomainField("Rotazione", DomainFieldType.Integer)]
    [NonPersistent]
    [Exportable()]
    public int RotationAngle {
      get { return GetCustomPropertyValue("RotationAngle", 0);}
      set { SetCustomPropertyValue("RotationAngle", value); }
    }

    #region XpoObject Members

    public override string GetCustomFields() {
      return "PageWidthInMm+PageHeightInMm,PrintXInMm+PrintYInMm,ProducesWhite,RotationAngle";
    }

    #endregion
  }
}
