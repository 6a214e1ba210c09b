using System.Linq;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Lists the files (documents, 3D models) the photo loader read; confirming takes the chosen
    /// ones, as many as the range allows, into ViewState.SelectedGenericFiles.
    /// </summary>
    public class SelectGenericFilesView : OrderViewBase, IConfirmable
    {
        private readonly ListBox files = new ListBox { SelectionMode = SelectionMode.Multiple, DisplayMemberPath = "Name" };
        private readonly Range<int> noOfFilesToSelect;

        public SelectGenericFilesView(Range<int> noOfFilesToSelect) : base(null)
        {
            this.noOfFilesToSelect = noOfFilesToSelect;
            Content = files;
        }

        public bool Confirm()
        {
            var selected = files.SelectedItems.Cast<GenericFileMediaItem>().ToList();
            if (!noOfFilesToSelect.Contains(selected.Count))
            {
                this.ShowMessage("S_Views_SelectGenericFiles_WrongNumberOfFiles");
                return false;
            }
            ViewState.SelectedGenericFiles.Clear();
            ViewState.DeselectedGenericFiles.Clear();
            foreach (GenericFileMediaItem file in files.Items)
            {
                (selected.Contains(file) ? ViewState.SelectedGenericFiles : ViewState.DeselectedGenericFiles).Add(file);
            }
            return true;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            files.ItemsSource = ViewState.PhotoLoader == null ? null : ViewState.PhotoLoader.Items.OfType<GenericFileMediaItem>().ToList();
        }
    }
}
