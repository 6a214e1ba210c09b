/*
 * Lists the printer-queue documents still waiting to be printed and lets the user delete some or
 * all of them. UpdateData loads the list fresh from the view's UnitOfWork. Both delete commands
 * ask for confirmation first, then pass a collection to DeleteDocuments. That method deletes each
 * document, commits once and reloads the list. Confirm always lets the user leave the view.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class IxvonoPrinterQueueDocumentsToPrintView : DataOrderViewBase, IConfirmable
    {
        #region Costruttori

        static IxvonoPrinterQueueDocumentsToPrintView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IxvonoPrinterQueueDocumentsToPrintView), new FrameworkPropertyMetadata(typeof(IxvonoPrinterQueueDocumentsToPrintView)));
        }

        #endregion

        #region Implementazione IConfirmable

        /// <summary>
        /// Always true, so this view never holds back navigation.
        /// </summary>
        public bool Confirm()
        {
            return true;
        }

        #endregion

        #region OnApplyTemplate

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // UpdateData and both delete commands read this field, so they depend on the template
            // having been applied.
            this.listView = (ListView)this.GetTemplateChild("PART_DocumentsListView");
        }

        #endregion

        #region OnLoaded

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        #endregion

        #region RegisterCommands

        protected override void RegisterCommands(Base.Commanding.CommandRegistry r)
        {
            base.RegisterCommands(r);

            r.Register("DeleteSelectedDocuments", this.DeleteSelectedDocuments);
            r.Register("DeleteAllDocuments", this.DeleteAllDocuments);
        }

        #endregion

        #region UpdateData

        protected override void UpdateData()
        {
            // Each call queries the unit of work again; the list is never patched in place.
            this.listView.ItemsSource = PrinterQueueDocument.GetDocumentsToPrint(this.UnitOfWork);
        }

        #endregion

        #region Metodi (private)

        /// <summary>
        /// Cancella tutti i documenti della lista.
        /// </summary>
        private void DeleteAllDocuments()
        {
            ViewUtils.ShowConfirmation(this, "S_Views_IxvonoPrinterQueueDocumentsToPrint_DeleteAllDocumentsConfirmation", () =>
            {
                // The query runs again when the user confirms, so documents queued after the list
                // was last shown are deleted as well.
                var documents = PrinterQueueDocument.GetDocumentsToPrint(this.UnitOfWork);
                this.DeleteDocuments(documents);
            });
        }

        /// <summary>
        /// Cancella i documenti indicati.
        /// </summary>
        private void DeleteDocuments(ICollection<PrinterQueueDocument> documents)
        {
            foreach (var document in documents)
            {
                document.Delete();
            }
            // A single commit covers every deletion, and the list is then reloaded so the deleted
            // documents disappear.
            this.UnitOfWork.CommitChanges();
            this.UpdateData();
        }

        /// <summary>
        /// Cancella i documenti selezionati.
        /// </summary>
        private void DeleteSelectedDocuments()
        {
            // With nothing selected no confirmation is shown and nothing happens.
            if (this.listView.SelectedItems.Count > 0)
            {
                ViewUtils.ShowConfirmation(this, "S_Views_IxvonoPrinterQueueDocumentsToPrint_DeleteSelectedDocumentsConfirmation", () =>
                {
                    // The selection is read when the user confirms, and ToList copies it before
                    // DeleteDocuments reloads the list.
                    var documents = this.listView.SelectedItems.Cast<PrinterQueueDocument>().ToList();
                    this.DeleteDocuments(documents);
                });
            }
        }

        #endregion

        #region Campi

        private ListView listView;

        #endregion
    }
}
