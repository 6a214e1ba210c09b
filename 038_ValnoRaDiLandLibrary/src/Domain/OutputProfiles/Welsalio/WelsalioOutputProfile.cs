/*
 * Sends each order envelope to a flatbed printer as PDF layers written into three hot folders:
 * photo, white and gloss. It does not transfer the order. The three folder paths are kept as
 * custom property values, and WelsalioProcessOrderEnvelopeJob reads them. AfterConstruction sets
 * the name and the default folders, then generates the channels. CreateChannelByName gives every
 * channel created by name a fixed 100 × 100 mm size. GetProcessJob hands each envelope to the job
 * that builds and copies the PDFs.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Welsalio {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using DevExpress.Xpo;
  using ValnoRa.Base;
  using ValnoRa.Base.IO;
  using System.Windows;

  /// <summary>
  /// Profile for the Welsalio UV flatbed. It writes PDF layers to three hot folders instead of
  /// transferring orders.
  /// </summary>
  [CreableType("Welsalio")]
  [MapInheritance(MapInheritanceType.OwnTable)]
  public class WelsalioOutputProfile : OutputProfile {
    public WelsalioOutputProfile(Session session)
      : base(session) {
    }

    /// <summary>
    /// Returns false, so images are not forced to JPEG.
    /// </summary>
    public override bool ConvertEverythingToJpeg {
      get {
        return false;
      }
    }

    /// <summary>
    /// The folder settings are NonPersistent, so they have no column of their own and go through
    /// the custom property store. Each defaults to null when unset. The key strings must match
    /// those listed in GetCustomFields.
    /// </summary>
    [DomainField("Gloss Directory", DomainFieldType.Directory)]
    [Exportable(Overwrite = false)]
    [NonPersistent]
    public string GlossDestination {
      get {
        return GetCustomPropertyValue("GlossDestination", (string)null);
      }

      set {
        SetCustomPropertyValue("GlossDestination", value);
      }
    }

    [Exportable(Overwrite = false)]
    [NonPersistent]
    [DomainField("Photo Directory", DomainFieldType.Directory)]
    public string PhotoDestination {
      get {
        return GetCustomPropertyValue<string>("PhotoDestination", null);
      }
      set {
        SetCustomPropertyValue<string>("PhotoDestination", value);
      }
    }

    /// <summary>
    /// Returns false because output reaches the printer only through files that the process job
    /// drops into the hot folders.
    /// </summary>
    public override bool SupportsOrderTransfer {
      get {
        return false;
      }
    }

    [Exportable(Overwrite = false)]
    [DomainField("White Directory", DomainFieldType.Directory)]
    [NonPersistent]
    public string WhiteDestination {
      get {
        return GetCustomPropertyValue<string>("WhiteDestination", null);
      }
      set {
        SetCustomPropertyValue<string>("WhiteDestination", value);
      }
    }

    public override void AfterConstruction() {
      base.AfterConstruction();

      // Base
      Name = "Welsalio";

      // The defaults sit under a Welsalio folder on the system drive root, e.g. C:\Welsalio\Photo.
      PhotoDestination = Path.Combine(PathUtils.SystemDriveRoot, "Welsalio", "Photo");
      // The white and gloss defaults follow the same system-drive pattern as the photo folder, so
      // all three sit side by side.
      WhiteDestination = Path.Combine(PathUtils.SystemDriveRoot, "Welsalio", "White");
      GlossDestination = Path.Combine(PathUtils.SystemDriveRoot, "Welsalio", "Gloss");

      GenerateChannels(null);
    }

    public override bool ApplyWhiteBorders() {
      return true;
    }

    public override bool CanEnlarge() {
      return true;
    }

    public override bool CanExistInTheSameOrderEnvelope(OrderLine orderLine1, OrderLine orderLine2) {
      return true;
    }

    public override bool CanReduce() {
      return true;
    }

    public override OutputProfileChannel CreateChannelByName(string name) {
      // The constructor pins both the minimum and maximum size to 100 mm, so every channel made
      // here prints exactly 100 × 100 mm.
      return GenerateChannel(name, delegate(Session session) { return new WelsalioOutputProfileChannel(session, 100, 100); });
    }

    /// <summary>
    /// The comma-separated names must match the keys used by the three destination properties.
    /// </summary>
    public override string GetCustomFields() {
      return "PhotoDestination,WhiteDestination,GlossDestination";
    }

    public override Type GetOutputProfileChannelType() {
      return typeof(WelsalioOutputProfileChannel);
    }

    public override int GetOutputProfileTypePriority() {
      return 9;
    }

    /// <summary>
    /// The profile is offered under both the Minilab and the Generic profile type.
    /// </summary>
    public override IEnumerable<OutputProfileType> GetOutputProfileTypes() {
      yield return OutputProfileType.Minilab;
      yield return OutputProfileType.Generic;
    }

    public override ProcessOrderEnvelopeJob GetProcessJob(object orderEnvelopeKey) {
      return new WelsalioProcessOrderEnvelopeJob(orderEnvelopeKey);
    }

  }
}
