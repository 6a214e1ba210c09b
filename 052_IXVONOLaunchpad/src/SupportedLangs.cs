/*
 * Keeps the user-selectable languages as an observable collection read from
 * Res/app_supported_langs.xml. It tracks a default and a selected language and raises
 * LanguageChanged whenever the selection is set. Instance through Instance9 each lazily create
 * their own separate collection under one shared lock. Each collection therefore loads the file on
 * its own and keeps its own selection and subscribers. In design mode the collection holds one
 * SupportedLang built without file data, serving as both default and selected. Otherwise a missing
 * or unreadable file is reported in a message box.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Windows;
using IXVONO.I18N;

namespace IXVONO.Launchpad
{
    /// <summary>
    /// Handlers receive the language that was just assigned to SelectedLang.
    /// </summary>
    public delegate void OnLanguageChanged(SupportedLang lang);

    class SupportedLangs : ObservableCollection<SupportedLang>, INotifyPropertyChanged
    {
        /// <summary>
        /// One lock object is shared by all ten lazy accessors, so creating one instance briefly
        /// blocks creation of the others.
        /// </summary>
        private static object syncRoot = new object();

        private static volatile SupportedLangs instance = null;
        /// <summary>
        /// Each numbered field backs its own accessor and holds a collection separate from instance
        /// and from the others.
        /// </summary>
        private static volatile SupportedLangs instance1 = null;
        private static volatile SupportedLangs instance2 = null;
        private static volatile SupportedLangs instance3 = null;
        private static volatile SupportedLangs instance4 = null;
        private static volatile SupportedLangs instance5 = null;
        private static volatile SupportedLangs instance6 = null;
        private static volatile SupportedLangs instance7 = null;
        private static volatile SupportedLangs instance8 = null;
        private static volatile SupportedLangs instance9 = null;

        public const string FILENAME = @"./Res/app_supported_langs.xml";

        private SupportedLangs()
        {
            // In the designer no file is read, so the collection gets one entry, created with only
            // the owning collection.
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject())) 
            {
                SupportedLang lang = new SupportedLang(this);
                this.Add(lang);
                defaultLang = lang;
                selectedLang = lang;
              
            } 
            else
            {
                try
                {
                    // The relative path resolves against the current working directory, not the
                    // application folder.
                    file =
                        new FileInfo(FILENAME);

                    if (!file.Exists)
                    {
                        // Throwing here sends a missing file to the catch below, so it is handled
                        // the same way as a parse error.
                        throw new FileNotFoundException("File does not exists", file.FullName);
                    }
                    Load();
                }
                catch (Exception ex)
                {
                    // The collection keeps whatever entries Load added before the failure, which
                    // is none if the file was missing.
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        public static SupportedLangs Instance
        {
            get
            {
                // Double-checked creation: the lock is taken only while instance is still null,
                // and the second check stops a duplicate build.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new SupportedLangs();
                    }
                }
                return SupportedLangs.instance;
            }
        }

        /// <summary>
        /// Assigning SelectedLang on this object does not affect Instance or any other numbered
        /// instance.
        /// </summary>
        public static SupportedLangs Instance1
        {
            get
            {
                if (instance1 == null)
                {
                    lock (syncRoot)
                    {
                        if (instance1 == null)
                            instance1 = new SupportedLangs();
                    }
                }
                return SupportedLangs.instance1;
            }
        }

        public static SupportedLangs Instance2
        {
            get
            {
                if (instance2 == null)
                {
                    lock (syncRoot)
                    {
                        if (instance2 == null)
                            instance2 = new SupportedLangs();
                    }
                }
                return SupportedLangs.instance2;
            }
        }
        public static SupportedLangs Instance3
        {
            get
            {
                if (instance3 == null)
                {
                    lock (syncRoot)
                    {
                        if (instance3 == null)
                            instance3 = new SupportedLangs();
                    }
                }
                return SupportedLangs.instance3;
            }
        }
        public static SupportedLangs Instance4
        {
            get
            {
                if (instance4 == null)
                {
                    lock (syncRoot)
                    {
                        if (instance4 == null)
                            instance4 = new SupportedLangs();
                    }
                }
                return SupportedLangs.instance4;
            }
        }
        public static SupportedLangs Instance5
        {
            get
            {
                if (instance5 == null)
                {
                    lock (syncRoot)
                    {
                        if (instance5 == null)
                            instance5 = new SupportedLangs();
                    }
                }
                return SupportedLangs.instance5;
            }
        }
        public static SupportedLangs Instance6
        {
            get
            {
                if (instance6 == null)
                {
                    lock (syncRoot)
                    {
                        if (instance6 == null)
                            instance6 = new SupportedLangs();
                    }
                }
                return SupportedLangs.instance6;
            }
        }
        public static SupportedLangs Instance7
        {
            get
            {
                if (instance7 == null)
                {
                    lock (syncRoot)
                    {
                        if (instance7 == null)
                            instance7 = new SupportedLangs();
                    }
                }
                return SupportedLangs.instance7;
            }
        }
        public static SupportedLangs Instance8
        {
            get
            {
                if (instance8 == null)
                {
                    lock (syncRoot)
                    {
                        if (instance8 == null)
                            instance8 = new SupportedLangs();
                    }
                }
                return SupportedLangs.instance8;
            }
        }
        public static SupportedLangs Instance9
        {
            get
            {
                if (instance9 == null)
                {
                    lock (syncRoot)
                    {
                        if (instance9 == null)
                            instance9 = new SupportedLangs();
                    }
                }
                return SupportedLangs.instance9;
            }
        }
        private FileInfo file = null;
        private SupportedLang defaultLang = null;
        private SupportedLang selectedLang = null;

        public SupportedLang DefaultLang
        {
            get { return defaultLang; }
        }
        public SupportedLang SelectedLang
        {
            get { return selectedLang; }
            // The event fires on every assignment, including null or the same language again. Load
            // writes the field directly, so no event fires during loading.
            set
            {
                selectedLang = value;
                if (LanguageChanged != null)
                    LanguageChanged(selectedLang);

            }
        }
        public event OnLanguageChanged LanguageChanged;

        private void Load()
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.Load(file.FullName);
            XPathNavigator navigator = xmlDocument.CreateNavigator();
            // Each direct child of the supported_langs root becomes one SupportedLang, which reads
            // its flags from the node.
            XPathNodeIterator nodesIterator = navigator.Select("/supported_langs/*");

            double count = 0;
            double max = nodesIterator.Count;

            while (nodesIterator.MoveNext())
            {
                count++;
                var x = new SupportedLang(this, nodesIterator.Current);

                // A later entry marked Default or Selected replaces an earlier one. Both are
                // recorded even when the entry is disabled, so DefaultLang or SelectedLang may not
                // be in the collection.
                if (x.Default)
                    defaultLang = x;
                if (x.Selected)
                    selectedLang = x;
                // Only enabled entries are listed for the user.
                if (x.Enabled)
                    this.Add(x);
            }
        }

        public void ChangeToDefaultLanguage()
        {
            // If the file marked no entry as Default, DefaultLang is null and this line throws
            // NullReferenceException.
            this.DefaultLang.Selected = true;
        }
    }
}
