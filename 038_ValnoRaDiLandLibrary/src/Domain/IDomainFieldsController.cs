/*
 * Answers whether a named field is visible and announces changes through an event.
 */
using System;

namespace ValnoRa.DiLand.Library.Domain
{
    public interface IDomainFieldsController
    {
        event EventHandler FieldsChanged;
        bool IsFieldVisible(string field);
    }
}
