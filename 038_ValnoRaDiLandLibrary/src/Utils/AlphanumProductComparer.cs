using System.Collections;
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Utils
{
    /// <summary>
    /// Orders products by their names in the given language, as <see cref="AlphanumNameComparer"/> orders names.
    /// </summary>
    public class AlphanumProductComparer : IComparer<Product>, IComparer
    {
        private readonly string language;

        public AlphanumProductComparer(string language)
        {
            this.language = language;
        }

        int IComparer.Compare(object x, object y)
        {
            return this.Compare((Product)x, (Product)y);
        }

        public int Compare(Product x, Product y)
        {
            return AlphanumNameComparer.CompareStrings(x.GetTranslatedString(language, "Name", x.Name), y.GetTranslatedString(language, "Name", y.Name));
        }
    }
}
