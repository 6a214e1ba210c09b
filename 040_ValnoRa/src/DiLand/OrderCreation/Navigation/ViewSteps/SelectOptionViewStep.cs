using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Shows the options from AddOptions as buttons and hands the argument of the chosen one to
    /// SelectOption. A category option opens its children as a new level; cancelling goes back up
    /// one level before it leaves the step.
    /// </summary>
    public abstract class SelectOptionViewStep : OrderViewStep
    {
        private readonly Stack<ICollection<Option>> parentOptions = new Stack<ICollection<Option>>();

        private ICollection<Option> currentOptions = new List<Option>();

        private ICollection<Option> options;

        /// <summary>
        /// The title of the level shown, from the chosen category; empty keeps the step's title.
        /// </summary>
        public string CustomizedViewTitle { get; set; }

        /// <summary>
        /// False keeps a single option with no argument from being chosen without showing the
        /// step; chosen on screen, it reaches SelectOption as any other.
        /// </summary>
        protected virtual bool SupportsNullArgument
        {
            get { return false; }
        }

        protected virtual bool UseUniformGrids
        {
            get { return false; }
        }

        public override void Initialize()
        {
            base.Initialize();
            // Choosing an option is what moves on: the shell offers no Next button of its own.
            this.ForceHideActivateNextViewButton = true;
            this.parentOptions.Clear();
            this.CustomizedViewTitle = null;
            var list = new List<Option>();
            this.AddOptions(list.Add);
            this.options = list;
            this.currentOptions = list;
        }

        public bool IsInRoot()
        {
            return this.parentOptions.Count == 0;
        }

        /// <summary>
        /// A single plain option that allows it is chosen without showing the step.
        /// </summary>
        public override bool VerifyAndApplyAutoForward()
        {
            if (this.options != null && this.options.Count == 1)
            {
                Option option = this.options.First();
                if (option.SupportsAutoForward && !option.IsCategory && option.Children.Count == 0 && (option.Argument != null || this.SupportsNullArgument))
                {
                    this.OnSelect(option.Argument);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Opens the category's children as the new level; false keeps the current level.
        /// </summary>
        internal virtual bool SelectCategory(Option option)
        {
            this.parentOptions.Push(this.currentOptions);
            this.currentOptions = option.Children;
            this.CustomizedViewTitle = option.ViewStepTitle;
            return true;
        }

        protected abstract void AddOptions(Action<Option> add);

        /// <summary>
        /// Adds an option for every visible child of the category, a category option holding its
        /// own visible children. filter, when given, must accept the item too.
        /// </summary>
        protected void AddOptionsFromPresentationCategory(Action<Option> add, PresentationCategory category, Func<object, bool> filter = null)
        {
            if (category == null)
            {
                return;
            }

            string language = this.ViewNavigator.ViewState.Language;
            foreach (PresentationItem item in category.GetSortedChildren())
            {
                if (!this.IsItemVisible(item) || (filter != null && !filter(item)))
                {
                    continue;
                }

                PresentationItem sourceItem = item;
                var option = new Option(
                    loadImages => sourceItem.GetButtonContentContext(language, loadImages, filter),
                    context => this.GetUpdatedButtonContentContext(sourceItem, context),
                    sourceItem) { BeginNewPage = item.BeginNewPage };

                var childCategory = item as PresentationCategory;
                if (childCategory != null)
                {
                    option.IsCategory = true;
                    option.ViewStepTitle = childCategory.ViewStepTitle;
                    this.AddOptionsFromPresentationCategory(option.Children.Add, childCategory, filter);
                    if (option.Children.Count == 0)
                    {
                        continue;
                    }
                }

                add(option);
            }
        }

        /// <summary>
        /// Adds an option for every visible item of the menu with this id in SinglePageOptionMenus.xml;
        /// the argument of each is its command (null for an item without one).
        /// </summary>
        protected void AddOptionsFromMenu(Action<Option> add, string menuId)
        {
            var uri = new Uri("/ValnoRa.DiLand.OrderCreation;component/SinglePageOptionMenus.xml", UriKind.Relative);
            XDocument doc;
            using (var stream = Application.GetResourceStream(uri).Stream)
            {
                doc = XDocument.Load(stream);
            }

            var items = doc.Element("MenuList").Elements("Menu")
                .Where(x => string.Equals((string)x.Attribute("Id"), menuId, StringComparison.OrdinalIgnoreCase))
                .Elements("Category").Elements("Item");
            foreach (XElement item in items)
            {
                string command = (string)item.Attribute("Command");
                if (command != null && !this.IsMenuCommandVisible(command))
                {
                    continue;
                }

                add(new Option(new ButtonContentContext((string)item.Attribute("Name")), command));
            }
        }

        /// <summary>
        /// Adds an option for every file of the directory, shown with the image GetManipulatedImage
        /// makes of it; the argument of each is the file's path.
        /// </summary>
        protected void AddFileOptionsFromDirectory(Action<Option> add, string directory)
        {
            foreach (string path in System.IO.Directory.GetFiles(directory).OrderBy(x => x))
            {
                string file = path;
                add(new Option(loadImages => new ButtonContentContext { Image = loadImages ? this.GetManipulatedImage(file) : null }, null, file));
            }
        }

        protected virtual System.Windows.Media.Imaging.BitmapSource GetManipulatedImage(string path)
        {
            return ValnoRa.Base.Imaging.ImagingUtils.OpenResizedBitmapSource(path, new Size(700, 700));
        }

        protected virtual int GetMaxOptionsPerPage()
        {
            return int.MaxValue;
        }

        /// <summary>
        /// A localisation key shown when there is nothing to choose.
        /// </summary>
        protected virtual string GetMessageWhenNoOptions()
        {
            return "S_Views_SelectOption_NoOptions";
        }

        protected override FrameworkElement GetOrderContent()
        {
            if (this.options == null)
            {
                this.Initialize();
            }

            if (this.options.Count == 0)
            {
                return this.GetOrderContentWhenNoOptions();
            }

            return new SelectOptionView(this.currentOptions, this.GetMaxOptionsPerPage(), this.OnSelect, this.SelectCategory, this.GetParentOptions, this.UseUniformGrids, this);
        }

        protected virtual FrameworkElement GetOrderContentWhenNoOptions()
        {
            string message = this.ViewNavigator.ViewState.LocManager.GetString(this.GetMessageWhenNoOptions());
            return new FinalMessageView(message, TimeSpan.MaxValue, null);
        }

        protected virtual ButtonContentContext GetUpdatedButtonContentContext(PresentationItem sourceItem, ButtonContentContext defaultContext)
        {
            return defaultContext;
        }

        protected virtual bool IsItemVisible(PresentationItem item)
        {
            return item.ComputedVisible;
        }

        protected virtual bool IsMenuCommandVisible(string command)
        {
            return true;
        }

        protected abstract void SelectOption(object argument);

        /// <summary>
        /// Pops the level above the one shown; null at the root.
        /// </summary>
        private ICollection<Option> GetParentOptions()
        {
            if (this.parentOptions.Count == 0)
            {
                return null;
            }

            this.currentOptions = this.parentOptions.Pop();
            if (this.parentOptions.Count == 0)
            {
                this.CustomizedViewTitle = null;
            }

            return this.currentOptions;
        }

        private void OnSelect(object argument)
        {
            this.SelectOption(argument);
        }
    }
}
