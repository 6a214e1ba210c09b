/*
 * Describes a tree node tied to an XPO Session, with a parent, a settable sibling position and
 * child add, remove, list and reload operations. SupportsChildren reports whether it can hold
 * children, and CanDelete accompanies Delete.
 */
using System.Collections.Generic;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Library.Domain
{
    public interface ITreeViewElement
    {
        ITreeViewElement Parent { get; }
        int Position { get; set; }
        Session Session { get; }
        bool SupportsChildren { get; }

        void AddChild(ITreeViewElement child);
        bool CanDelete();
        void Delete();
        ICollection<ITreeViewElement> GetChildren();
        void ReloadChildren();
        void RemoveChild(ITreeViewElement child);
    }
}
