/*
 * Shows Solnovex products in the domain object editor, labelled by Header. Creating and deleting
 * are turned off, so only existing products can be edited.
 */
namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
    using ValnoRa.DiLand.Library.Domain;

    public class SolnovexProductController : DomainObjectController<SolnovexProduct>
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

        public override string GetDisplayMemberPath()
        {
            return "Header";
        }
    }
}
