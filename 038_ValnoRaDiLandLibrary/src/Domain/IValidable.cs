/*
 * Returns validation messages from an implementer as a collection of strings.
 */
using System.Collections.Generic;

namespace ValnoRa.DiLand.Library.Domain
{
    public interface IValidable
    {
        ICollection<string> Validate();
    }
}
