using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;

namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView
{
    /// <summary>
    /// Edits the given list of themes in place: adds and deletes themes, and sets a theme's name,
    /// background mode and backgrounds, picked among the files in the backgrounds directory.
    /// </summary>
    public partial class EditThemesProcessView : UserControl, IConfirmable
    {
        private readonly List<ProductTheme> themes;
        private bool updating;

        public EditThemesProcessView(List<ProductTheme> themes)
        {
            InitializeComponent();
            this.themes = themes;
            ModeComboBox.ItemsSource = Enum.GetValues(typeof(ProductThemeBackgroundMode));
            BackgroundsListBox.ItemsSource = DiLandRepository.Current.BackgroundsDirectory.GetFiles("*.jpg")
                .Where(x => !x.Name.EndsWith("-ICON.jpg") && !x.Name.EndsWith("-TINY.jpg"))
                .Select(x => new ProductBackground { Id = x.Name }).ToList();
            ThemesListBox.ItemsSource = themes;
        }

        private ProductTheme SelectedTheme
        {
            get { return ThemesListBox.SelectedItem as ProductTheme; }
        }

        public bool Confirm()
        {
            return true;
        }

        private void AddItem(object sender, RoutedEventArgs e)
        {
            var theme = new ProductTheme { Name = "Theme " + (themes.Count + 1) };
            themes.Add(theme);
            ThemesListBox.Items.Refresh();
            ThemesListBox.SelectedItem = theme;
        }

        private void DeleteItem(object sender, RoutedEventArgs e)
        {
            if (SelectedTheme != null)
            {
                themes.Remove(SelectedTheme);
                ThemesListBox.Items.Refresh();
            }
        }

        private void WhenBackgroundsChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!updating && SelectedTheme != null)
            {
                SelectedTheme.Backgrounds = BackgroundsListBox.SelectedItems.Cast<ProductBackground>().ToList();
            }
        }

        private void WhenModeChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!updating && SelectedTheme != null && ModeComboBox.SelectedItem != null)
            {
                SelectedTheme.BackgroundMode = (ProductThemeBackgroundMode)ModeComboBox.SelectedItem;
            }
        }

        private void WhenNameChanged(object sender, TextChangedEventArgs e)
        {
            if (!updating && SelectedTheme != null)
            {
                SelectedTheme.Name = NameTextBox.Text;
            }
        }

        /// <summary>
        /// Shows the selected theme's values; its backgrounds are matched by id.
        /// </summary>
        private void WhenThemeChanged(object sender, SelectionChangedEventArgs e)
        {
            updating = true;
            var theme = SelectedTheme;
            NameTextBox.Text = theme != null ? theme.Name : string.Empty;
            ModeComboBox.SelectedItem = theme != null ? (object)theme.BackgroundMode : null;
            BackgroundsListBox.SelectedItems.Clear();
            if (theme != null && theme.Backgrounds != null)
            {
                foreach (var background in BackgroundsListBox.Items.Cast<ProductBackground>().Where(x => theme.Backgrounds.Any(y => y.Id == x.Id)))
                {
                    BackgroundsListBox.SelectedItems.Add(background);
                }
            }
            updating = false;
        }
    }
}
