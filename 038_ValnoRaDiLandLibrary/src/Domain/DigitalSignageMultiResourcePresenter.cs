/*
 * Abstract base for resources that hold an ordered list of child resources and appear as
 * expandable tree nodes. The tree interface is backed directly by the Children association.
 * GetDigitalSignageResource builds the SDK presenter through the base class, then appends the SDK
 * object of each valid child in Position order. It returns null when no child contributes, so an
 * empty group is skipped by its own parent in the same way.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using DigitalSignageSdk = ValnoRa.Base.DigitalSignage;

namespace ValnoRa.DiLand.Library.Domain
{
    public abstract class DigitalSignageMultiResourcePresenter : DigitalSignageResource, ITreeViewElement
    {
        public DigitalSignageMultiResourcePresenter(Session session)
			: base(session)
		{ }

        /// <summary>
        /// Aggregated: the children belong to this presenter, and the other end of the association
        /// is DigitalSignageResource.Parent.
        /// </summary>
        [Exportable]
        [Association]
        [Aggregated]
        public XPCollection<DigitalSignageResource> Children
        {
            get { return GetCollection<DigitalSignageResource>("Children"); }
        }

        #region ITreeViewElement Members
        bool ITreeViewElement.SupportsChildren
        {
            get { return true; }
        }

        void ITreeViewElement.AddChild(ITreeViewElement child)
        {
            Children.Add((DigitalSignageResource)child);
        }

        ICollection<ITreeViewElement> ITreeViewElement.GetChildren()
        {
            return Children.ToList<ITreeViewElement>();
        }

        void ITreeViewElement.ReloadChildren()
        {
            Children.Reload();
        }

        void ITreeViewElement.RemoveChild(ITreeViewElement child)
        {
            Children.Remove((DigitalSignageResource)child);
        }
        #endregion

        public override DigitalSignageSdk.DigitalSignageResource GetDigitalSignageResource()
        {
            var returnValue = false;

            // The cast requires every subclass's CreateDigitalSignageResource to return an SDK
            // multi-resource presenter, otherwise it throws here.
            var res = (DigitalSignageSdk.DigitalSignageMultiResourcePresenter)base.GetDigitalSignageResource();

            if (Children.Count > 0)
            {
                // Sorting by Position keeps the display order the same as the saved order; ties
                // keep the collection's order.
                foreach (var child in Children.OrderBy(x => x.Position))
                {
                    // Normalmente se siamo in questo ramo, la risorsa corrente è valida.
                    // Solo per sicurezza andiamo ugualmente a verificare la validità tramite IsValid()
                    if (child.IsValid())
                    {
                        var cR = child.GetDigitalSignageResource();
                        if (cR != null)
                        {
                            res.Resources.Add(cR);
                            returnValue = true;
                        }
                    }
                }

                // Null results both when there are no children and when every child is invalid or
                // builds nothing.
                if (returnValue)
                    return res;
            }
            return null;
        }
    }
}
