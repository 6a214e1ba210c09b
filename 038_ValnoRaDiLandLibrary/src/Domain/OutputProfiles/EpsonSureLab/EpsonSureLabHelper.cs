/*
 * Ensures the database holds an EpsonSureLab output profile: in one unit of work it reuses the
 * first existing one or creates one, regenerates its channels and commits.
 */
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab
{
    public static class EpsonSureLabHelper
    {
        public static void InitializeDatabase()
        {
            using (UnitOfWork ss = new UnitOfWork())
            {
                EpsonSureLabOutputProfile pOEP = DomainHelper.GetOutputProfiles(ss).FirstOrDefault(x => x is EpsonSureLabOutputProfile) as EpsonSureLabOutputProfile;
                     
                if (pOEP == null)
                {
                    pOEP = new EpsonSureLabOutputProfile(ss);
                }

                pOEP.GenerateChannels(null);
                ss.CommitChanges();
            }
        }
    }
}
