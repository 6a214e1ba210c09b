using System.Windows;

namespace ValnoRa.Base.ComponentModel
{
    /// <summary>
    /// Target of a drag and drop operation between a dragged element and this one.
    /// </summary>
    public interface IDroppable
    {
        /// <summary>Indica si se acepta la operación de drop entre el elemento arrastrado y el elemento actual.</summary>
        /// <param name="data">El elemento que se arrastra.</param>
        bool AcceptDrag(DropData data);

        /// <summary>Llena el elemento actual con el elemento arrastrado.</summary>
        /// <param name="data">El elemento que se arrastra.</param>
        bool DoDrop(DropData data);

        /// <summary>
        /// Returns a visual for this element, limited by maxSize.
        /// </summary>
        FrameworkElement GetThumbnail(Size maxSize);
    }
}
