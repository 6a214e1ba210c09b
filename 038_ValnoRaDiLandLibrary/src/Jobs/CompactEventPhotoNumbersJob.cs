using System;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// After a purge, numbers the photos of each event and group again from 1 in their present
    /// order, so no gaps are left, and sets the group's counter to the last number given.
    /// </summary>
    public class CompactEventPhotoNumbersJob : UnitOfWorkJob
    {
        protected override void ExecuteIntoUnitOfWork(UnitOfWork uow)
        {
            foreach (var photos in new XPCollection<EventPhoto>(uow).Where(x => x.Event != null).GroupBy(x => new { x.Event, Group = x.Group ?? String.Empty }))
            {
                int number = 0;
                foreach (var photo in photos.OrderBy(x => x.Number))
                {
                    photo.Number = ++number;
                }
                var counter = photos.Key.Event.GroupCounters.FirstOrDefault(x => String.Equals(x.Group, photos.Key.Group, StringComparison.OrdinalIgnoreCase));
                if (counter != null)
                {
                    counter.LastNumber = number;
                }
            }
        }
    }
}
