/*
 * Base class for leaf items in the presentation tree, each under a PresentationCategory parent,
 * with page-break, error and position values kept in the XPO property store. As an
 * ITreeViewElement it reports no child support, and every child operation throws
 * NotSupportedException. Saving an item walks up the Parent chain and marks the topmost object as
 * manually changed. A Name change also raises Header, and Name and Description translations can be
 * filled from an INI file.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using Org.Mentalis.Files;

namespace ValnoRa.DiLand.Library.Domain
{
    public abstract class PresentationItem : OrderableObject, ITreeViewElement
    {
        public PresentationItem(Session session) : base(session) { }

        [Exportable]
        public bool BeginNewPage
        {
            get { return GetPropertyValue<bool>("BeginNewPage"); }
            set { SetPropertyValue("BeginNewPage", value); }
        }

        /// <summary>
        /// An item with HasError set is hidden even when the base visibility says it is visible.
        /// </summary>
        public override bool ComputedVisible
        {
            get { return base.ComputedVisible && !HasError; }
        }

        public bool HasError
        {
            get { return GetPropertyValue<bool>("HasError"); }
            set { SetPropertyValue("HasError", value); }
        }

        /// <summary>
        /// Defaults to Name, and OnPropertyChanged re-raises Header only when Name changes, so an
        /// override built on other properties gets no Header notification from them.
        /// </summary>
        public virtual string Header
        {
            get { return Name; }
        }

        [Association]
        public PresentationCategory Parent
        {
            get { return GetPropertyValue<PresentationCategory>("Parent"); }
            set { SetPropertyValue("Parent", value); }
        }

        [Exportable]
        public int Position
        {
            get { return GetPropertyValue<int>("Position"); }
            set { SetPropertyValue("Position", value); }
        }

        /// <summary>
        /// Exposes the category as the tree parent; this is null for an item with no category.
        /// </summary>
        ITreeViewElement ITreeViewElement.Parent
        {
            get { return Parent; }
        }

        bool ITreeViewElement.SupportsChildren
        {
            get { return false; }
        }

        protected override bool HasToRegistryGlobalUniqueIdOnDeleting
        {
            get { return true; }
        }

        /// <summary>
        /// AfterConstruction runs for new objects only, so loaded objects keep their stored
        /// BeginNewPage.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            BeginNewPage = false;
        }

        /// <summary>
        /// These preview and thumbnail hooks return null here, and subclasses override the ones
        /// they can render.
        /// </summary>
        public virtual FrameworkElement GetDefaultQuickBookThemePreview()
        {
            return null;
        }

        public virtual System.Windows.Media.Imaging.BitmapSource GetMediaItemDefaultThumbnail()
        {
            return null;
        }

        public virtual FrameworkElement GetPresentationCategoryPreviewPart()
        {
            return null;
        }

        public override string GetPrintToolFields()
        {
            return GetFields();
        }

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

        /// <summary>
        /// A missing file returns at once and leaves existing translations untouched.
        /// </summary>
        public void LoadTranslationsFromFile(string path)
        {
            if (!System.IO.File.Exists(path))
                return;

            var ini = new IniReader(path);
            // Each name serves both as the translation fetched by GetOrCreateTranslation and as
            // the entry read for every language.
            var sections = new[] { "Name", "Description" };

            foreach (var section in sections)
            {
                var t = GetOrCreateTranslation(section);

                // Absent entries yield the empty default, so these six language fields are
                // overwritten even when the file lacks them.
                t.Italian = ini.ReadString("it", section, string.Empty);
                t.English = ini.ReadString("en", section, string.Empty);
                t.Spanish = ini.ReadString("es", section, string.Empty);
                t.Portuguese = ini.ReadString("pt", section, string.Empty);
                t.French = ini.ReadString("fr", section, string.Empty);
                t.German = ini.ReadString("de", section, string.Empty);

                // A second pass reads an entry named after each readable and writable string
                // property. Because it runs after the six codes, a non-empty "English" entry
                // replaces the value just read from "en".
                foreach (var propertyInfo in t.GetType().GetProperties())
                {
                    if (propertyInfo.CanRead &&
                        propertyInfo.CanWrite &&
                        propertyInfo.PropertyType == typeof(string))
                    {
                        var value = ini.ReadString(propertyInfo.Name, section, null);

                        // The default here is null, and a value is written only when HasContent
                        // accepts it, so missing entries leave the property as it was.
                        if (value.HasContent())
                            propertyInfo.SetValue(t, value, null);
                    }
                }
            }
        }


        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName.Equals("Name", StringComparison.OrdinalIgnoreCase))
                OnPropertyChanged("Header");
        }

        protected override void OnSaving()
        {
            base.OnSaving();

            //Imposta la categoria principale come "Manual Changed"
            PresentationItem parent = this;
            // Parent is a PresentationCategory that can still be assigned to this variable, so the
            // loop climbs to the root. An item without a parent marks itself.
            while (parent.Parent != null)
                parent = parent.Parent;

            parent.IsManuallyChanged = true;
        }

        void ITreeViewElement.Delete()
        {
            Delete();
        }
    }
}
