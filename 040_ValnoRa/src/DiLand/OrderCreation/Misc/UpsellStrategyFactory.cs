/*
 * Decides whether to suggest an upsell product during order creation, and what to show in its
 * preview. The base strategy never names a product or category, so its preview product list is
 * empty and its preview photos are the selected photo items with positive quantity. Subclasses
 * override SuggestUpsell and these lookups. The generic strategy searches the children of the
 * default presentation category from Settings for the category with the most TProduct products. It
 * suggests an upsell only when such a category exists and no selected photo with a positive
 * quantity already uses a TProduct.
 */
namespace ValnoRa.DiLand.OrderCreation.Misc {
    using System.Collections.Generic;
    using System.Linq;
    using DevExpress.Xpo;
    using ValnoRa.DiLand.Library.Domain;
    using MediaLoading;
    using Navigation;
    using Base.Utils;

    public abstract class UpsellStrategy
    {
        public abstract bool SuggestUpsell(OrderViewState state);

        public virtual string GetMessage()
        {
            return "S_Upsell_AddProductQuestion";
        }

        public virtual ICollection<PhotoItem> GetPhotoItemsForPreview(OrderViewState state)
        {
            return CollectionUtils
                    .FilterByType<PhotoItem>(state.PhotoLoader.Items)
                    .Where(x => x.Selected && x.Quantity > 0)
                    .ToList();
        }

        public virtual PresentationCategory GetPresentationCategory(OrderViewState state)
        {
            return null;
        }


        public virtual Product GetProduct(OrderViewState state)
        {
            return null;
        }

        public virtual ICollection<Product> GetProductsForPreview(OrderViewState state)
        {
            Product product = GetProduct(state);

            // A specific product takes precedence over a category; when there is neither, an empty
            // list is returned rather than null.
            if (product != null) return new List<Product> { product };

            PresentationCategory category = GetPresentationCategory(state);
            if (category != null) {
                return category.GetAllChildrenProductByType<Product>().ToList();
            } else {
                return new List<Product>();
            }
        }
    }   

    public class ProductTypeUpsellStrategy<TProduct> : UpsellStrategy
        where TProduct : Product
    {
        public override PresentationCategory GetPresentationCategory(OrderViewState state)
        {
            var unitOfWork = state.UnitOfWork;
            Settings settings = Settings.GetSettings(unitOfWork);
            PresentationCategory root = settings.DefaultProductPresentationCategory;

            // Ties on the TProduct count go to the category with fewer products overall: 3 of 4
            // beats 3 of 10. The result is null when no child category holds a TProduct.
            return root.GetAllChildrenByType<PresentationCategory>(false)
                .Select(x => new
                {
                    Category = x,
                    AllProductCount = x.GetAllChildrenProductByType<Product>().Count(),
                    ThisProductCount = x.GetAllChildrenProductByType<TProduct>().Count(),
                })
                .Where(x => x.ThisProductCount > 0)
                .OrderByDescending(x => x.ThisProductCount)
                .ThenBy(x => x.AllProductCount)
                .Select(x => x.Category)
                .FirstOrDefault();
        }

        public override ICollection<Product> GetProductsForPreview(OrderViewState state)
        {
            ICollection<Product> products = base.GetProductsForPreview(state);

            // The preview is narrowed to TProduct items when any exist; otherwise the whole list
            // is kept.
            List<TProduct> thisProducts = products.OfType<TProduct>().ToList();
            if (thisProducts.Count > 0)
            {
                return thisProducts.Cast<Product>().ToList();
            }

            return products;
        }

        public override bool SuggestUpsell(OrderViewState state)
        {
            if (GetPresentationCategory(state) == null)
            {
                return false;
            }

            List<PhotoItem> photoItems = CollectionUtils
                .FilterByType<PhotoItem>(state.PhotoLoader.Items)
                .Where(x => x.Selected && x.Quantity > 0)
                .ToList();

            // Unselected photos and photos with zero quantity do not count as already holding the
            // product.
            if (photoItems.Any(x => x.Product is TProduct))
            {
                return false;
            }

            return true;
        }
    }
}
