/*
 * Subclasses report problems by appending messages to the caller's errors list.
 */
using System.Collections.Generic;

namespace ValnoRa.Base.WindowsApp.Validations
{
    public abstract class Validation
    {
        public abstract void Validate(IList<string> errors);
    }
}
