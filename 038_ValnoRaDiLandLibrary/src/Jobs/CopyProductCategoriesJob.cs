using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Gives a category the tree of another: its subcategories (matched by name, made where
    /// missing) and a copy of every other item not there yet.
    /// </summary>
    public class CopyProductCategoriesJob : UnitOfWorkJob
    {
        private readonly object fromKey;
        private readonly object toKey;

        public CopyProductCategoriesJob(object fromKey, object toKey)
        {
            this.fromKey = fromKey;
            this.toKey = toKey;
        }

        protected override void ExecuteIntoUnitOfWork(UnitOfWork uow)
        {
            Copy(uow.GetObjectByKey<PresentationCategory>(this.fromKey), uow.GetObjectByKey<PresentationCategory>(this.toKey));
        }

        private static void Copy(PresentationCategory from, PresentationCategory to)
        {
            foreach (PresentationItem item in from.GetSortedChildren())
            {
                var category = item as PresentationCategory;
                if (category != null)
                {
                    Copy(category, to.GetOrCreateChildCategoryByName(category.Name));
                }
                else if (!to.Children.Any(x => x.Header == item.Header && x.GetType() == item.GetType()))
                {
                    var copy = (PresentationItem)item.Clone(false);
                    copy.Position = to.GetNextChildPosition();
                    to.Children.Add(copy);
                }
            }
        }
    }
}
