using System.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Links every product that the category tree does not hold yet into its default category under
    /// the given root (the special category of its kind, see Product.GetDefaultCategory). For a
    /// BramerenLab the tree is rebuilt: the existing product links go first.
    /// </summary>
    public class RegenerateProductCategoriesJob : UnitOfWorkJob
    {
        private readonly int categoryKey;

        public RegenerateProductCategoriesJob(int categoryKey)
        {
            this.categoryKey = categoryKey;
        }

        public bool IsBramerenLab { get; set; }

        protected override void ExecuteIntoUnitOfWork(UnitOfWork uow)
        {
            var root = uow.GetObjectByKey<PresentationCategory>(categoryKey);
            var links = root.GetAllChildrenByType<ProductPresentationLink>().ToList();
            if (IsBramerenLab)
            {
                links.ForEach(x => x.Delete());
                links.Clear();
            }
            var linkedProducts = links.Select(x => x.Product).ToList();
            foreach (var product in DomainHelper.GetAllProducts(uow).Where(x => !linkedProducts.Contains(x)))
            {
                product.CreatePresentationLink(product.GetDefaultCategory(root));
            }
            root.Purge();
        }
    }
}
