/*
 * Declares a single callback to run when fields change.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public interface IFieldsChanged
    {
        void OnFieldsChanged();
    }
}
