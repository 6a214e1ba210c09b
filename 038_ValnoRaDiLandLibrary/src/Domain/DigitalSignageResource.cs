/*
 * Abstract persistent base for every digital-signage tree item. It holds the scheduling counts,
 * the display window, the position among siblings, overlay texts and the link to a parent
 * presenter. Subclasses supply the header, the field list and the bare SDK object, and
 * GetDigitalSignageResource copies repetitions, frequence and ordered texts onto that object. New
 * items receive defaults in AfterConstruction and a position the first time they are saved.
 * IsValid filters items by their counts and by the current time, and as a leaf the item reports no
 * children and rejects child operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using DigitalSignageSdk = ValnoRa.Base.DigitalSignage;

namespace ValnoRa.DiLand.Library.Domain
{
	[DomainObject("S_Config_DigitalSignageResource_SingularName", "", "")]
	public abstract class DigitalSignageResource : DomainObject, ITreeViewElement
	{
		public DigitalSignageResource(Session session)
			: base(session)
		{ }

        [Exportable]
        [DomainField("S_Config_DigitalSignageResource_Frequence", DomainFieldType.Integer)]
        public int Frequence
        {
            get { return GetPropertyValue<int>("Frequence"); }
            set { SetPropertyValue<int>("Frequence", value); }
        }

        [Exportable]
        [DomainField("S_Config_DigitalSignageResource_MaxDate", DomainFieldType.DateTime)]
        public DateTime MaxDate
        {
            get { return GetPropertyValue<DateTime>("MaxDate"); }
            set { SetPropertyValue<DateTime>("MaxDate", value); }
        }

        [Exportable]
        [DomainField("S_Config_DigitalSignageResource_MinDate", DomainFieldType.DateTime)]
        public DateTime MinDate
        {
            get { return GetPropertyValue<DateTime>("MinDate"); }
            set { SetPropertyValue<DateTime>("MinDate", value); }
        }

        [Exportable]
        [DomainField("S_Config_DigitalSignageResource_MinimumDurationInSeconds", DomainFieldType.Integer)]
        public int MinimumDurationInSeconds
        {
            get { return GetPropertyValue<int>("MinimumDurationInSeconds"); }
            set { SetPropertyValue<int>("MinimumDurationInSeconds", value); }
        }

        /// <summary>
        /// Other end of the presenter's Children collection; it is null for a top-level item, and
        /// in that case OnSaving numbers the item from 0.
        /// </summary>
        [Association]
        public DigitalSignageMultiResourcePresenter Parent
        {
            get { return GetPropertyValue<DigitalSignageMultiResourcePresenter>("Parent"); }
            set { SetPropertyValue<DigitalSignageMultiResourcePresenter>("Parent", value); }
        }

        [Exportable]
        public int Position
        {
            get { return GetPropertyValue<int>("Position"); }
            set { SetPropertyValue<int>("Position", value); }
        }

        [Exportable]
        [DomainField("S_Config_DigitalSignageResource_Repetitions", DomainFieldType.Integer)]
        public int Repetitions
        {
            get { return GetPropertyValue<int>("Repetitions"); }
            set { SetPropertyValue<int>("Repetitions", value); }
        }

        public virtual bool SupportsTexts
        {
            get { return false; }
        }

        [Exportable]
        [Association]
        [Aggregated]
        public XPCollection<DigitalSignageText> Texts
        {
            get { return GetCollection<DigitalSignageText>("Texts"); }
        }

        [Exportable]
        [DomainField("S_Config_DigitalSignageResource_UniformToFill", DomainFieldType.Boolean, ImplementationDate = "2019-03")]
        public bool UniformToFill
        {
            get { return GetPropertyValue<bool>("UniformToFill"); }
            set { SetPropertyValue<bool>("UniformToFill", value); }
        }

        /// <summary>
        /// Called only from GetDigitalSignageResource, which decorates the returned object, so
        /// implementations should set only type-specific values.
        /// </summary>
        protected abstract DigitalSignageSdk.DigitalSignageResource CreateDigitalSignageResource();

        public abstract string Header { get; }

        #region ITreeViewElement Members
        ITreeViewElement ITreeViewElement.Parent
        {
            get { return Parent; }
        }

        bool ITreeViewElement.SupportsChildren
        {
            get { return false; }
        }

        /// <summary>
        /// Leaf items refuse every child operation; callers must check SupportsChildren, which is
        /// false here, before calling any of these.
        /// </summary>
        void ITreeViewElement.AddChild(ITreeViewElement child)
        {
            throw new NotSupportedException();
        }

        ICollection<ITreeViewElement> ITreeViewElement.GetChildren()
        {
            throw new NotSupportedException();
        }

        void ITreeViewElement.ReloadChildren()
        {
            throw new NotSupportedException();
        }

        void ITreeViewElement.RemoveChild(ITreeViewElement child)
        {
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// The defaults make a new item pass IsValid at once: one repetition, a frequence of 1 and
        /// a date window wide enough to contain the present.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Imposto i valori di default
            this.Repetitions = 1;
            this.Frequence = 1;
            this.MinimumDurationInSeconds = 5;
            // -1 is the marker that OnSaving replaces with the next free position on the first
            // save.
            this.Position = -1;
            this.MinDate = new DateTime(1900, 1, 1);
            this.MaxDate = new DateTime(2999, 12, 31);
        }

        protected override void OnSaving()
        {
            base.OnSaving();

            if (Position == -1)
            {
                // Se non ho ancora assegnato l'oridine, assegno il successivo all'ultimo già esistente
                if (Parent != null && Parent.Children.Count > 0)
                {
                    // Example: siblings at 0, 1 and 3 give 4, so gaps are kept rather than filled;
                    // if the only sibling counted is this item still at -1, the result is 0.
                    Position = Parent.Children.Max(x => x.Position) + 1;
                }
                else
                {
                    Position = 0;
                }
            }
        }

        /// <summary>
        /// A presenter calls this only for children that pass IsValid. Texts are added in Position
        /// order, and each duration is converted from whole seconds to a TimeSpan.
        /// </summary>
        public virtual DigitalSignageSdk.DigitalSignageResource GetDigitalSignageResource()
        {
            DigitalSignageSdk.DigitalSignageResource resource = CreateDigitalSignageResource();

            resource.Repetitions = Repetitions;
            resource.Frequence = Frequence;

            foreach (var text in Texts.OrderBy(x => x.Position))
            {
                resource.Texts.Add(new DigitalSignageSdk.DigitalSignageText(text.Text, TimeSpan.FromSeconds(text.DurationInSeconds)));
            }

            return resource;
        }

        public override string GetPrintToolFields()
        {
            // The print tool reuses each subclass's field list, so changing GetFields changes both
            // outputs.
            return GetFields();
        }

        void ITreeViewElement.Delete()
        {
            Delete();
        }

        public virtual bool IsValid()
        {
            // Zero or negative counts make the item invalid whatever its date window.
            if (Repetitions < 1)
            {
                return false;
            }

            if (Frequence < 1)
            {
                return false;
            }

            // This uses local time, and both bounds are inclusive, so an item whose MaxDate is
            // exactly now is still valid.
            var now = DateTime.Now;
            return MinDate <= now && now <= MaxDate;
        }
	}
}
