/*
 * Channel type for HP DesignJet profiles that offers glossy and matte paper. The process job picks
 * the glossy or matte print mode from each order line's paper type.
 */
using System.Collections.Generic;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.HPDesignJet
{
    [MapInheritance(MapInheritanceType.ParentTable)]
    public class HPDesignJetOutputProfileChannel : OutputProfileChannel
    {
        #region Overridden Methods

        public override System.Collections.Generic.ICollection<PaperType> GetPaperTypes()
        {
            return new List<PaperType>() { PaperType.Glossy, PaperType.Matte };
        }

        #endregion

        public HPDesignJetOutputProfileChannel(Session session) : base(session) { }
    }
}
