/*
 * Carries the product chosen for an event export.
 */
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.WindowsApp.Events
{
    internal class ExportParameters
    {
        public Product Product { get; set; }
    }
}
