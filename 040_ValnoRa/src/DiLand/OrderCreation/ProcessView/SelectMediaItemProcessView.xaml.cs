/*
 * Lets the user pick one media item from a media control, mic. The constructor only stores the
 * loader, group, filter and optional preselected item. When the view is loaded, it stops any
 * loader mic already holds, attaches the new one, starts it, and opens a session on the group if
 * one was given. It then applies the filter and lays the items out in three rows. It preselects an
 * item before refreshing the view, and SelectedItem always reads back whatever mic has selected at
 * that moment.
 */
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.MediaLoading;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    public partial class SelectMediaItemProcessView : UserControl, IConfirmable
    {
        private readonly MediaFilter filter;
        private readonly MediaGroup group;
        [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "Field used as parameter.")]
        private readonly MediaItem selectedItem;
        private readonly MediaLoader loader;

        /// <summary>
        /// No loader work happens here; all of it waits for the Loaded event.
        /// </summary>
        public SelectMediaItemProcessView(MediaLoader loader, MediaGroup group, MediaFilter filter, MediaItem selectedItem = null)
        {
            InitializeComponent();
            this.loader = loader;
            this.group = group;
            this.filter = filter;
            this.selectedItem = selectedItem;
            Loaded += WhenLoaded;
        }

        public MediaItem SelectedItem
        {
            get { return mic.SelectedItem; }
        }

        #region IConfirmable Members

        /// <summary>
        /// Always returns true, so confirming is never blocked, even when nothing is selected.
        /// </summary>
        public bool Confirm()
        {
            return true;
        }

        #endregion

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            // fermo il loader se già è aperto
            if (mic.Loader != null)
                mic.Loader.Stop();

            // attacco il nuovo loader e faccio partire la sessione
            mic.Clear();
            mic.Loader = loader;
            mic.Loader.Start();
            if (group != null)
                mic.Loader.BeginSession(group, true, false);

            // When no filter was passed, the loader's Root is used as the filter instead.
            mic.ApplyFilter(filter ?? mic.Loader.Root);

            // visualizzo e seleziono il primo item aperto a meno che non ce ne sia uno già selezionato
            mic.Rows = 3;
            mic.AutoCalcColumns();

            // An item given to the constructor takes precedence over the first opened item. If
            // both are null, nothing is selected, but UpdateView still runs with null.
            MediaItem opened = selectedItem ?? mic.GetOpenedItems<MediaItem>().FirstOrDefault();
            if (opened != null)
                mic.SelectedItems.Add(opened);

            mic.UpdateView(opened, false);
        }
    }
}
