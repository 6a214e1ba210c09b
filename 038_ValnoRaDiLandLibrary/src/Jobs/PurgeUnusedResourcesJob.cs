using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Deletes the digital signage resources that belong to no sequence or presenter: outside
    /// every sequence they are shown nowhere.
    /// </summary>
    public class PurgeUnusedResourcesJob : UnitOfWorkJob
    {
        protected override void ExecuteIntoUnitOfWork(UnitOfWork uow)
        {
            foreach (var resource in new XPCollection<DigitalSignageResource>(uow).Where(x => x.Parent == null && !(x is DigitalSignageSequence)).ToList())
            {
                resource.Delete();
            }
        }
    }
}
