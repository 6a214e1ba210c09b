/*
 * Finalizes the current order in a relay job. It first decides whether the order is processed now
 * or left waiting, then stamps and commits the order, optionally adds and renders a ticket page,
 * marks the order Completed and wakes the server's order processor. The checks only ever switch
 * ProcessOrderAtEnd off. A required but unconfirmed payment under LanleDor throws before any
 * commit. Failures in ticket rendering, statistics, purging and receipt printing are logged and do
 * not stop the step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Converters;
using ValnoRa.Base.IO;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class OrderProcessingViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            OrderViewState viewState = ViewNavigator.ViewState;
            Order order = ViewNavigator.ViewState.Order;
            var settings = DiLandApp.Core.Settings;
            var librarySettings = ValnoRa.DiLand.Library.Domain.Settings.GetSettings(viewState.UnitOfWork);

            // Captures the caller's ProcessOrderAtEnd before the checks below lower it. The
            // summary receipt at the end therefore follows the original request, not whether
            // processing really ran.
            bool dialogMustBeStillDisplayedIfOrderProcessingIsDone = viewState.ProcessOrderAtEnd;
            
            //Gestione Metodo Pagamento API
            if (DiLandApp.Core.SystemSettings.SupportsLanleDor)
            {
                // The cashback is copied before the payment check, but it reaches the database
                // only through the later commit, which an abort never reaches.
                order.CashbackAmount = DiLandApp.Core.LastCashbackAmount.Value;
            }

            // With LanleDor support, a payment screen that was required but not confirmed is an
            // error, and the exception aborts the step.
            if (DiLandApp.Core.SystemSettings.SupportsLanleDor == true && viewState.HasToDisplayPaymentScreen() && viewState.IsPaymentConfirmed == false)
            {
                throw new ApplicationException("Process screen without expected payment => Order is aborted!");
            }

            // With the AutomaticaSystems interface, the same unconfirmed payment does not abort:
            // the order is still saved and marked Completed, and only Process is skipped.
            if (DiLandApp.Core.AutomaticaSystemsInterface != null && viewState.HasToDisplayPaymentScreen() && viewState.IsPaymentConfirmed == false)
            {
                //Se non c'è il pagamento lo mettiamo in attesa
                viewState.ProcessOrderAtEnd = false;
            }
            // Controllo in caso di WaitToCard e nn c'è stato ancora il pagamento lo blocco a EXPECTING
            OrderConfirmationMode confirmationMode = viewState.GetOrderConfirmationMode();
            // SimulatePayment without a credit card payment leaves the order unprocessed.
            if (confirmationMode == OrderConfirmationMode.SimulatePayment && viewState.PaidByCreditCard == false)
            {
                viewState.ProcessOrderAtEnd = false;
            }

            // Confirmation from the local application, or any mode with delayed processing, also
            // defers processing.
            if (confirmationMode == OrderConfirmationMode.FromLocalApplication || viewState.HasOrderConfirmationModeWithDelayedProcess)
            {
                viewState.ProcessOrderAtEnd = false;
            }


            //Gestione Sistemi Stampa
            if (order.Lines.Any(x => x.Product != null && x.Product.Priority == ProductPriority.Delayed))
                viewState.ProcessOrderAtEnd = false;

            // IsPhotoBookPlusD systems never process here, just like orders holding any product
            // with Delayed priority.
            if (DiLandApp.Core.SystemSettings.IsPhotoBookPlusD)
                viewState.ProcessOrderAtEnd = false;

            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                // On AlviVik systems, processing happens only when every channel the order uses is
                // available.
                if (!viewState.Order.AreAllUsedChannelsAvailable())
                {
                    viewState.ProcessOrderAtEnd = false; // non si processano gli ordini per kiosk che non riesco a stampare
                }
            }

            // Any used profile with DravezaAlwaysPrintTicketOnChannel forces a ticket even when
            // HasToCreateTicket was false.
            if (order.GetUsedOutputProfiles().Any(x => x.DravezaAlwaysPrintTicketOnChannel))
            {
                viewState.HasToCreateTicket = true;
            }


            var ticketOutputProfileChannel = librarySettings.TicketProduct.DefaultOutputProfileChannel;

            bool createTicketOrderPage = ticketOutputProfileChannel != null && viewState.HasToCreateTicket;

            DiLandApp.Core.Logger.Info("Inizio fase di processo");

            // The number, end time and archive type are committed before the ticket page is added
            // or processing starts, so they stay stored even if Process throws.
            order.GenerateOrderNumberAndInfo();
            order.EndOperationDateTime = DateTime.Now;
            order.ArchiveType = viewState.ArchiveType;
            
            viewState.UnitOfWork.CommitChanges();
            DiLandApp.Core.Logger.Info("Ordine salvato con Number e EndUserName");
            if (createTicketOrderPage)
            {
                // Counts how many of PrintReceipt and PrintShopReceipt are on, with a floor of
                // one: both on gives 2, one on gives 1, and both off also gives 1.
                int ticketCopies = new bool[]{ DiLandApp.Core.Settings.PrintReceipt, DiLandApp.Core.Settings.PrintShopReceipt}.Count(x => x);
                ticketCopies = Math.Max(1, ticketCopies);
                order.AddTicketOrderPage(ticketCopies, ticketOutputProfileChannel);
            }

            if (viewState.ProcessOrderAtEnd)
            {
                order.Process();
                order.DumpToLog("OrderProcessingViewStep");
                try
                {
                    // Templates are tried in this order: for each used profile name,
                    // CustomTicket_<name>.xaml and then Ticket_<name>.xaml in the receipts
                    // directory, then the global custom ticket and ticket files. The first file
                    // that exists wins. For profiles A and B this gives CustomTicket_A, Ticket_A,
                    // CustomTicket_B, Ticket_B, then the global files.
                    List<FileInfoEx> candidates = new List<FileInfoEx>();
                    foreach (string oX in order.GetUsedOutputProfiles().Select(x => x.Name))
                    {
                        candidates.Add(DiLandApp.Core.FileSystemEntries.ReceiptsDirectory.GetChildFile("CustomTicket" + "_" + oX + ".xaml"));
                        candidates.Add(DiLandApp.Core.FileSystemEntries.ReceiptsDirectory.GetChildFile("Ticket" + "_" + oX + ".xaml"));
                    }

                    candidates.Add(DiLandApp.Core.FileSystemEntries.CustomTicketFile);
                    candidates.Add(DiLandApp.Core.FileSystemEntries.TicketFile);

                    FileInfoEx ticketFile = candidates.FirstOrDefault(x => x.Exists);
                    if (ticketFile != null)
                    {
                        // The page is rendered only when a ticket page was added above.
                        if (createTicketOrderPage)
                        {
                            order.RenderTicketOrderPage(ticketFile.FullName, DiLandApp.Core.CreateReceiptParameters(),  DiLandApp.Core.Settings.ReceiptLanguage);
                        }

                        // When the order has an email address for the ticket, a receipt image is
                        // also queued for upload.
                        if (!string.IsNullOrEmpty(order.EmailForTicket))
                        {
                            this.CreateVatTicketDirectory(order, ticketFile);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Template and rendering errors are only logged, so a ticket problem does not
                    // stop the order from being completed.
                    DiLandApp.Core.Logger.Error(ex);
                }
            }
            // Completed is set and committed whether or not the order was processed here.
            order.Status = OrderStatus.Completed;
            viewState.UnitOfWork.CommitChanges();

            try
            {
                EventPhotoStats.RegisterOrder(order, viewState.EventPhotoExportProfiles);
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error("Errore in registrazione statistiche", ex);
            }

            DiLandApp.Core.Logger.Info("Ordine processato e salvato");

            viewState.ProcessedEnvelopeNumbers.Clear();
            viewState.ProcessedEnvelopeNumbers.AddRange(viewState.Order.Envelopes.Select(x => x.Number));

            DiLandApp.Core.Logger.Info("ProcessedEnvelopeNumbers");

            DiLandApp.Core.Server.WakeUpOrderProcessor();

            DiLandApp.Core.Logger.Info("WakeUpOrderProcessor");

            try
            {
                order.PurgeEmptyLines();
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error("Errore in Purge", ex);
            }
            DiLandApp.Core.Logger.Info("Purge sull'ordine");

            try
            {
                // These are static members of OrderProcessedViewStep, so each processed order
                // overwrites the values left by the previous one.
                OrderProcessedViewStep.IsLocalPrintOnly = order.IsLocalPrintOnly();
                OrderProcessedViewStep.UsedOutputProfileKeys = order.GetUsedOutputProfileKeys();
            }
            catch (Exception ex)
            {
                DiLandApp.Core.Logger.Error("Errore in IsLocalPrintOnly", ex);
            }

            // Both print-order-process confirmation modes print the unlock barcode receipt;
            // failures are only logged.
            if (confirmationMode == OrderConfirmationMode.FromLocalApplicationWithPrintOrderProcess)
            {
                try
                {
                    DiLandApp.Core.PrintOrderProcessUnlockBarcodeReceipt(order);
                }
                catch (Exception ex)
                {
                    LogManager.GenericLogger.Error("Errore in QueueUserWorkItem-PrintOrderProcessUnlockCodeReceipt", ex);
                }
            }
            else if (confirmationMode == OrderConfirmationMode.WaitForCardPaymentWithPrintOrderProcess)
            {
                try
                {
                    DiLandApp.Core.PrintOrderProcessUnlockBarcodeReceipt(order);
                }
                catch (Exception ex)
                {
                    LogManager.GenericLogger.Error("Errore in QueueUserWorkItem-PrintOrderProcessUnlockCodeReceipt", ex);
                }
            }
                
            // Emailing the receipt replaces the printed summary receipt.
            if (viewState.SendReceiptByEmail)
            {
                dialogMustBeStillDisplayedIfOrderProcessingIsDone = false;
            }

            // The summary prints when the caller asked to process at the end, even if a check
            // above deferred processing.
            if (dialogMustBeStillDisplayedIfOrderProcessingIsDone)
            {
                try
                {
                    DiLandApp.Core.PrintOrderSummaryReceipt(order);
                }
                catch (Exception ex)
                {
                    LogManager.GenericLogger.Error("Errore in QueueUserWorkItem-PrintOrderSummaryReceipt", ex);
                }
            }

        }

        /// <summary>
        /// Creates a new folder with a GUID name under PendingReceiptsToUploadDirectory. It writes
        /// a rendered Receipt.jpg into it, plus a Receipt.xml that names the machine, the entry
        /// assembly's informational version and the ticket email.
        /// </summary>
        private void CreateVatTicketDirectory(Order order, FileInfoEx ticketXamlFile)
        {
            DirectoryInfoEx newDi =
                DiLandRepository.Current.PendingReceiptsToUploadDirectory.GetChildDirectory(Guid.NewGuid().ToString());

            FileInfoEx newFi = newDi.GetChildFile("Receipt.jpg");

            order.RenderTicketOrderPageToFile(
                ticketXamlFile.FullName,
                DiLandApp.Core.CreateReceiptParameters(),
                DiLandApp.Core.Settings.ReceiptLanguage,
                newFi.FullName);

            var emails = 
                                                    new System.Xml.Linq.XElement("Emails",
                                                    new System.Xml.Linq.XAttribute("Machine", (DomainGlobal.KisMachineName).OrDefault(System.Environment.MachineName)),
                                                    new System.Xml.Linq.XAttribute("LanrenexVersion", new AssemblyInformation(System.Reflection.Assembly.GetEntryAssembly()).InformationalVersion),
                                                                              new System.Xml.Linq.XElement("Email", order.EmailForTicket)
                                                                );
            emails.Save(newDi.GetChildFile("Receipt.xml").FullName);

            // The rename comes last, so a folder carrying the .COM name already holds both files.
            newDi.Rename(newDi.GetNameWithChangedExtension(".COM"));
        }
    }
}
