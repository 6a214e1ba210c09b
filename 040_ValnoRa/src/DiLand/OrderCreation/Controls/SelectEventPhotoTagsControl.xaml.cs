namespace ValnoRa.DiLand.OrderCreation.Controls {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using DevExpress.Xpo;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.WindowsApp.Components;

    /// <summary>
    /// Интеракция с контролом выбора тегов.
    /// </summary>
    public partial class SelectEventPhotoTagsControl : UserControl, IConfirmable {

        /// <summary>
        /// Статус использования функционала создания тегов.
        /// </summary>
        private readonly bool canCreateTags;

        /// <summary>
        /// Событие, включающее все теги.
        /// </summary>
        private readonly Event eventToUse;

        /// <summary>
        /// Неизменный менеджер единиц работ.
        /// </summary>
        private readonly UnitOfWorkViewManager viewManager;

        /// <summary>
        /// Теги, которые нужно установить после загрузки данных.
        /// </summary>
        private ICollection<EventTag> tagsToSet;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SelectEventPhotoTagsControl"/>.
        /// </summary>
        public SelectEventPhotoTagsControl() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="SelectEventPhotoTagsControl"/>.
        /// </summary>
        /// <param name="unitOfWork">Единица работы.</param>
        /// <param name="eventToUse">Событие, включа все теги.</param>
        /// <param name="canCreateTags">Статус использования функционала создания тегов.</param>
        public SelectEventPhotoTagsControl(UnitOfWork unitOfWork, Event eventToUse, bool canCreateTags) : this() {
            // The callback is passed here, yet the constructor still calls UpdateData itself once
            // all fields are set.
            this.viewManager = new UnitOfWorkViewManager(this, unitOfWork, this.UpdateData, false);
            this.eventToUse = eventToUse;
            this.canCreateTags = canCreateTags;

            // The family controls are built now, so SetTags calls made after construction reach
            // them directly.
            this.UpdateData();
        }

        /// <summary>
        /// Срабатывает при изменениии выделения.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// Подтверждает введенное.
        /// </summary>
        public bool Confirm() {
            // There is nothing to check, so confirmation always succeeds.
            return true;
        }

        /// <summary>
        /// Возвращает выбранные теги.
        /// </summary>
        public ICollection<EventTag> GetSelectedTags() {
            var result = new List<EventTag>();

            foreach (var control in this.GetControls()) {
                // Each family control may create new tags while its selection is collected (see
                // its GetSelectedTags).
                result.AddRange(control.GetSelectedTags());
            }

            return result;
        }

        /// <summary>
        /// Проверка, были ли выбраны теги. 
        /// </summary>
        /// <returns>Результат выполнения метода.</returns>
        public bool HasSelectedTags() {
            foreach (var control in this.GetControls()) {
                if (control.HasSelectedTags()) {
                    return true; 
                }
            }

            return false;
        }

        /// <summary>
        /// Устанавливает выбранные теги.
        /// </summary>
        /// <param name="tags">Теги для установки.</param>
        public void SetTags(IEnumerable<EventTag> tags) {
            // The tags are copied and kept so that UpdateData can apply them to family controls
            // that do not exist yet.
            this.tagsToSet = tags.ToList();
            foreach (var control in this.GetControls()) {
                control.SetTags(tags);
            }
        }

        /// <summary>
        /// Извлекает списко элементов управления, содержащихся внутри основного контрола.
        /// </summary>
        /// <returns>Коллекция контролов.</returns>
        private IEnumerable<SelectEventPhotoTagFamilyTagsControl> GetControls() {
            // Cast throws if Container holds any child that is not a family tag control.
            return this.Container.Children.Cast<SelectEventPhotoTagFamilyTagsControl>();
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
            // Children are built only once, when the container is empty, and later UpdateData
            // calls do nothing. As a result, the Clear below always runs on an empty collection.
            if (this.Container.Children.Count == 0) {
                // The family collection is reloaded from the store before the controls are built.
                this.eventToUse.TagFamilies.Reload();
                this.Container.Children.Clear();

                var families = this.eventToUse.TagFamilies;
                // There is one column per tag family.
                this.Container.Columns = families.Count;

                foreach (var tagFamily in families) {
                    var control = new SelectEventPhotoTagFamilyTagsControl(this.viewManager.UnitOfWork, tagFamily, this.canCreateTags);
                    // Selection changes from every family bubble up as this control's
                    // SelectionChanged.
                    control.SelectionChanged += this.WhenTagFamilyControlSelectionChanged;

                    this.Container.Children.Add(control);
                } 

                // Pending tags are applied once and then cleared. SetTags stores a fresh copy
                // before the Clear, so only that copy is emptied.
                if (this.tagsToSet != null && this.tagsToSet.Count > 0) {
                    this.SetTags(this.tagsToSet);
                    tagsToSet.Clear();
                }
            }
        }

        /// <summary>
        /// Обработчик события <see cref="SelectEventPhotoTagFamilyTagsControl.SelectionChanged"/>.
        /// </summary>
        private void WhenTagFamilyControlSelectionChanged(object sender, EventArgs e) {
            this.OnSelectionChanged();
        }
    }
}
