/*
 * Lets print tool users edit only the visibility and access password of presentation categories.
 * Categories are sorted by Position and labelled by Header. The items are the children of the
 * default product presentation category taken from the session's settings, and none can be created
 * or deleted.
 */
namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
    using ValnoRa.DiLand.Library.Domain;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    public class PrintToolPresentationCategoryController : DomainObjectController<PresentationCategory>
    {
        public override bool CanCreateNewObjects
        {
            get
            {
                return false;
            }
        }

        public override bool CanDeleteObjects
        {
            get
            {
                return false;
            }
        }

        public override string GetDefaultSortField()
        {
            return "Position";
        }

        public override string GetDisplayMemberPath()
        {
            return "Header";
        }

        public override IList GetItems(DevExpress.Xpo.Session session)
        {
            Settings settings = Settings.GetSettings(session);
            // Only the direct children are returned, copied into a new list. Deeper descendants of
            // the default category do not appear here.
            return settings.DefaultProductPresentationCategory.Children.ToList();
        }

        protected override string GetFields()
        {
            return "Visible,AccessPassword";
        }
    }
}
