using System.Collections.Generic;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    /// <summary>
    /// A group of products offered together. A category of prints starts a print order, any other
    /// a composition order.
    /// </summary>
    public class ProductCategory
    {
        private readonly string name;

        /// <summary>
        /// name is a localization key.
        /// </summary>
        public ProductCategory(string name, bool containsPrints)
        {
            this.name = name;
            ContainsPrints = containsPrints;
            Products = new List<Product>();
        }

        public bool ContainsPrints { get; private set; }
        public string Icon { get; set; }
        public string Name { get { return LocManager.GetString(name); } }
        public List<Product> Products { get; private set; }
    }
}
