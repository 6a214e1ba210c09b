using System;
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Orders items by a name taken from each, as <see cref="AlphanumNameComparer"/> orders names.
    /// </summary>
    public class CustomAlphanumNameComparer<T> : IComparer<T>
    {
        private readonly Func<T, string> getName;

        public CustomAlphanumNameComparer(Func<T, string> getName)
        {
            this.getName = getName;
        }

        public int Compare(T x, T y)
        {
            return AlphanumNameComparer.CompareStrings(getName(x), getName(y));
        }
    }
}
