/*
 * Fixes event photos that have no Group: each one with no Event but with a PhotoAcquisition takes
 * the acquisition's Event and Group. All changes commit together in one unit of work.
 */
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using DevExpress.Data.Filtering;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class UpdateEventPhotosJob : Job
    {
        protected override void OnExecute()
        {
            using (var unitOfWork = new UnitOfWork())
            {
                var eventPhotos = new XPCollection<Domain.EventPhoto>(unitOfWork, new BinaryOperator("Group", (string)null));
                foreach (var eventPhoto in eventPhotos)
                {
                    if (eventPhoto.Event == null && eventPhoto.PhotoAcquisition != null)
                    {
                        eventPhoto.Event = eventPhoto.PhotoAcquisition.Event;
                        eventPhoto.Group = eventPhoto.PhotoAcquisition.Group;
                    }
                }
                unitOfWork.CommitChanges();
            }
        }
    }
}
