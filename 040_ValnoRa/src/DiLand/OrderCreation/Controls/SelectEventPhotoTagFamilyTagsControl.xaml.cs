namespace ValnoRa.DiLand.OrderCreation.Controls {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Xpo;
    using ValnoRa.Base.Commanding;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.DiLand.WindowsApp.Components;

    /// <summary>
    /// Interaction logic for SelectEventPhotoTagFamilyTagsControl.xaml
    /// </summary>
    public partial class SelectEventPhotoTagFamilyTagsControl : UserControl {

        /// <summary>
        /// Семейство тегов, доступное пользователю.
        /// </summary>
        private readonly EventTagFamily tagFamily;

        /// <summary>
        /// Неизменный менеджер единиц работ.
        /// </summary>
        private readonly UnitOfWorkViewManager viewManager;

        /// <summary>
        /// Реестр команд.
        /// </summary>
        private readonly CommandRegistry registry;

        /// <summary>
        /// Признак загрузки данных.
        /// </summary>
        private bool isLoadingData;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SelectEventPhotoTagFamilyTagsControl"/>.
        /// </summary>
        public SelectEventPhotoTagFamilyTagsControl() {
            // Commands are registered after InitializeComponent, so the markup already exists when
            // the registry is created for this control.
            this.InitializeComponent();

            this.registry = new CommandRegistry(this);
            // The string key is the name the command is looked up by; changing it here without
            // changing the caller breaks the lookup.
            this.registry.Register("CreateNewTags", this.CreateNewTags);
        }

        /// <summary>
        /// Создает новые теги.
        /// </summary>
        private void CreateNewTags() {
            var inputControl = new InputControl(Convert.ToString(this.NewTagsTextBox.Text));
            // The dialog starts with the current box text, and the box is only overwritten inside
            // the callback passed to OpenDialog.
            ViewUtils.OpenDialog(this, "S_Controls_SelectEventPhotoTgaFamilyTagsControl_NewTags", inputControl, () => { this.NewTagsTextBox.Text = inputControl.TypedText; });
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SelectEventPhotoTagFamilyTagsControl"/>.
        /// </summary>
        /// <param name="unitOfWork">Единица работы.</param>
        /// <param name="tagFamily">Семство тегов, доступное пользователю.</param>
        /// <param name="canCreateTags">Статус использования функционала создания тегов.</param>
        public SelectEventPhotoTagFamilyTagsControl(UnitOfWork unitOfWork, EventTagFamily tagFamily, bool canCreateTags) : this() {
            this.viewManager = new UnitOfWorkViewManager(this, unitOfWork, this.UpdateData, true);
            this.tagFamily = tagFamily;
            // Only the input area is hidden; GetSelectedTags and HasSelectedTags still read
            // NewTagsTextBox.Text whatever its visibility.
            this.CanCreateNewTagsBox.Visibility = canCreateTags ? Visibility.Visible : Visibility.Collapsed;

        }

        /// <summary>
        /// Срабатывает при изменении выделения в списке.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Возвращает выбранные теги.
        /// </summary>
        public ICollection<EventTag> GetSelectedTags() {
            var result = new List<EventTag>();

            // List selections come first in the result, followed by typed names that match stored
            // tags, then newly created tags.
            result.AddRange(this.TagsListBox.SelectedItems.Cast<EventTag>());

            HashSet<string> newTypedTags = new HashSet<string>();

            // Example: text "red, Blue ,, red" with a stored tag "Red" gives "red", "Blue" and
            // "red". Both "red" entries resolve to the stored "Red", which is added once, and only
            // "Blue" is queued for creation.
            foreach (var newTag in this.GetNewTypedTags(this.NewTagsTextBox.Text)) {
                bool existsAlreadyInDataStore = false;

                foreach (var tagFromStore in this.tagFamily.GetAllTags()) {
                    // The match ignores case, so a typed name never creates a second tag that
                    // differs from a stored one only in letter case.
                    if (tagFromStore.Name.Equals(newTag, StringComparison.OrdinalIgnoreCase)) {
                        // This skips a tag that is already selected in the list or was already
                        // matched by an earlier typed name.
                        if (!result.Contains(tagFromStore)) {
                            result.Add(tagFromStore);
                        }
                            
                        existsAlreadyInDataStore = true;
                        break;
                    }
                }

                if (!existsAlreadyInDataStore) {
                    // The set removes repeats with identical spelling, so each distinct new name
                    // is passed to creation once.
                    newTypedTags.Add(newTag);
                }
            }

            if (newTypedTags.Count > 0) {
                // Calling this getter has a side effect: new tags are created in the view
                // manager's unit of work under the family's presentation category. It happens only
                // when at least one typed name had no stored match.
                foreach (var newTag in DomainHelper.CreateNewTags(this.viewManager.UnitOfWork, this.tagFamily.TagPresentationCategory, newTypedTags)) {
                    result.Add(newTag);
                }
            }

            return result;
        }

        /// <summary>
        /// Проверка, были ли выбраны теги. 
        /// </summary>
        /// <returns>Результат выполнения метода.</returns>
        public bool HasSelectedTags() {
            // Text is trimmed first, so text made only of spaces does not count as a selection.
            return this.TagsListBox.SelectedItems.Count > 0 || !string.IsNullOrEmpty(this.NewTagsTextBox.Text.Trim());
        }

        /// <summary>
        /// Устанавливает выбранные теги.
        /// </summary>
        /// <param name="tags">Теги для установки.</param>
        public void SetTags(IEnumerable<EventTag> tags) {
            // The flag stops the programmatic selection changes below from raising
            // SelectionChanged. The finally block clears it even if a step throws.
            this.isLoadingData = true;
            try {
                this.TagsListBox.SelectedItems.Clear();

                foreach (var tag in this.tagFamily.GetAllTags()) {
                    // Only tags from this family are selected and all others are ignored. This
                    // lets the parent pass one combined list to every family control.
                    if (tags.Contains(tag)) {
                        this.TagsListBox.SelectedItems.Add(tag);
                    }
                }
            } finally {
                this.isLoadingData = false;
            }
        }

        /// <summary>
        /// Получить новые введеные теги.
        /// </summary>
        /// <param name="newTags">Введеная строка с новыми тегами.</param>
        /// <returns>Коллекция новых тегов.</returns>
        private IEnumerable<string> GetNewTypedTags(string newTags) {
            if (!string.IsNullOrEmpty(newTags)) {
                // Names are separated by commas, trimmed, and empty entries are dropped. An empty
                // or null input gives an empty list.
                return newTags.Split(',').Select(x => x.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToList();
            }
            else {
                return new List<string>();
            }
        }

        /// <summary>
        /// Вызывает событие <see cref="SelectionChanged"/>.
        /// </summary>
        private void OnSelectionChanged() {
            DelegateUtils.Invoke(this.SelectionChanged, this, EventArgs.Empty);
        }

        /// <summary>
        /// Обновляет данные.
        /// </summary>
        private void UpdateData() {
            // Tags are shown in name order. Each call replaces the whole source.
            this.TagsListBox.ItemsSource = tagFamily.GetAllTags().OrderBy(tag => tag.Name);
        }

        /// <summary>
        /// Обработчик события <see cref="ListBox.SelectionChanged"/>.
        /// </summary>
        private void WhenTagsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // User changes are forwarded, but changes made during SetTags are not.
            if (!this.isLoadingData) {
                this.OnSelectionChanged();
            }
        }
    }
}
