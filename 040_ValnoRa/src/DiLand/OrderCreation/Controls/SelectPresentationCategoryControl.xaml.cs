namespace ValnoRa.DiLand.OrderCreation.Controls {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows.Controls;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Domain;

    /// <summary>
    /// Interaction logic for SelectPresentationCategoryControl.xaml
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Будет изменено.")]
    public partial class SelectPresentationCategoryControl : UserControl {

        /// <summary>
        /// Фильтр для отображения презентационных каьегорий.
        /// </summary>
        private Func<PresentationItem, bool> filterFunc;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SelectPresentationCategoryControl"/>.
        /// </summary>
        public SelectPresentationCategoryControl() {
            this.InitializeComponent();
            // This handler also fires for programmatic selection, including the first node
            // selected in EndUpdate.
            this.treeView.SelectedItemChanged += this.WhenSelectedItemChanged;
        }

        /// <summary>
        /// Срабатывает при изменении выделения в контроле.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Выбранная категория.
        /// </summary>
        public PresentationCategory SelectedPresentationCategory {
            // The result is null when nothing is selected or when the selected node's Tag is not a
            // category.
            get { return (this.treeView.SelectedItem as TreeViewItem)?.Tag as PresentationCategory; }
        }

        /// <summary>
        /// Добавляет категорию.
        /// </summary>
        /// <param name="name">Имя категории.</param>
        /// <param name="category">Котегория, которую нужно добавить.</param>
        public void AddPresentationCategory(string name, PresentationCategory category) {
            // A rejected category is dropped along with its entire subtree.
            if (this.IsCategoryValid(category)) {
                this.AddNode(this.treeView, name, category);
            }   
        }

        /// <summary>
        /// Применить фильтр  для отображения презентационных элементов.
        /// </summary>
        /// <typeparam name="T">Тип объекта.</typeparam>
        /// <param name="filterFunc">Условнo-выполняемая функция.</param>
        public void ApplyItemFilter<T>(Func<T, bool> filterFunc) where T : PresentationItem {
            // The filter only affects categories added after this call, because existing nodes are
            // not rebuilt. The cast throws if a checked item is not of type T.
            this.filterFunc = item => filterFunc.Invoke((T) item);
        }

        /// <summary>
        /// Обновляет весь контрол.
        /// </summary>
        public void BeginUpdate() {
            // Only nodes are removed; the item filter stays in force for the next additions.
            this.treeView.Items.Clear();
        }

        /// <summary>
        /// Количество категорий.
        /// </summary>
        public int CountCategories() {
            // Only top-level nodes are counted, not nested ones.
            return this.treeView.Items.Count;
        }

        /// <summary>
        /// Окончание обновления контрола.
        /// </summary>
        public void EndUpdate() {
            // Выделим первый item, если есть категории
            if (treeView.Items.Count > 0) {
                ((TreeViewItem) treeView.Items[0]).IsSelected = true;
            }
        }

        /// <summary>
        /// Добавление узла в контрол.
        /// </summary>
        /// <param name="parentItem">Родительский ЭУ.</param>
        /// <param name="name">Имя категории.</param>
        /// <param name="category">Категория.</param>
        private void AddNode(ItemsControl parentItem, string name, PresentationCategory category) {
            var node = new TreeViewItem {
                Header = string.IsNullOrEmpty(name) ? category.Name : name,
                IsExpanded = true,
                Tag = category
            };
            parentItem.Items.Add(node);

            // Children are taken in the category's sorted order. Only those that are categories
            // become nodes.
            foreach (var childItem in category.GetSortedChildren()) {
                // A child that is not a category becomes null here, and IsCategoryValid rejects
                // null, so it gets no node.
                var childCategory = childItem as PresentationCategory;
                if (this.IsCategoryValid(childCategory)) {
                    this.AddNode(node, childItem.NameInCentimetersOrInches, childCategory);
                }
            }
        }

        /// <summary>
        /// Сжатие элементов древовидной структуры контрола.
        /// </summary>
        private void CompressTreeViewItems() {
            if (this.treeView.Items.Count == 1) {
                var rootTreeViewItem = this.treeView.Items[0] as TreeViewItem;

                foreach (TreeViewItem item in new System.Collections.ArrayList(rootTreeViewItem.Items)) {
                    var parentItemsControl = item.Parent as ItemsControl;

                    parentItemsControl.Items.Remove(item);
                    this.treeView.Items.Add(item);
                }

                this.treeView.Items.Remove(rootTreeViewItem);
            }
        }

        /// <summary>
        /// Проверить категорию на возможность отображения.
        /// </summary>
        /// <param name="category">Категория.</param>
        /// <returns>Возможно ли ее отобразить</returns>
        private bool IsCategoryValid(PresentationCategory category) {
            bool result = false;

            // Without a filter, every category that passes its own validity check is shown, even
            // one with no items.
            if (category != null && category.IsValidPresentationCategory()) {
                result = true;

                if (this.filterFunc != null) {
                    result = false;

                    // With a filter, a category is shown only if some descendant that is not a
                    // category passes the filter. Example: if the filter matches nothing below a
                    // category, the category is hidden even though it is valid.
                    foreach (var item in category.GetAllChildrenByType<PresentationItem>()) {
                        if (!(item is PresentationCategory)) {
                            if (this.filterFunc.Invoke(item)) {
                                result = true;
                                break;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Вызывает событие <see cref="SelectionChanged"/>.
        /// </summary>
        private void OnSelectionChanged() {
            DelegateUtils.Invoke(this.SelectionChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// Обработчик события <see cref="TreeView.SelectedItemChanged"/>.
        /// </summary>
        private void WhenSelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e) {
            this.OnSelectionChanged();
        }

        /// <summary>
        /// Возвращает true, если в контроле единственная категория без дочерних элементов.
        /// </summary>
        public bool IsSingleChoice() {
            // Child nodes exist only for categories. So one top-level category that has items but
            // no subcategories counts as a single choice.
            if (this.treeView.Items.Count == 1) {
                var treeViewItem = (TreeViewItem) this.treeView.Items[0];

                return (treeViewItem.Items.Count == 0);
            }

            return false;
        }
    }
}
