/*
 * Base for output profiles that support order transfer. Because SupportsOrderTransfer is true
 * here, GetOutputProfileTypes yields only Lab, and yields Minilab only when a subclass overrides
 * the property to false.
 */
namespace ValnoRa.DiLand.Library.Domain.OutputProfiles {
    using System.Collections.Generic;
    using DevExpress.Xpo;

    [MapInheritance(MapInheritanceType.ParentTable)]
    [NonPersistent]
    public abstract class TransferOrderOutputProfile : OutputProfile {
        public TransferOrderOutputProfile(Session session) : base(session) {
        }

        public override bool SupportsOrderTransfer {
            get {
                return true;
            }
        }

        public override IEnumerable<OutputProfileType> GetOutputProfileTypes() {
            if (this.SupportsOrderTransfer) {
                yield return OutputProfileType.Lab;
            } else {
                yield return OutputProfileType.Minilab;
            }
        }
    }
}
