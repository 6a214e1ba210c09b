/*
 * Processes one order envelope in its own UnitOfWork. It takes the envelope only while it is
 * Queued, marks it Processing and commits that, creates and optionally composes pages, then hands
 * off to the subclass's ProcessOrderEnvelope. The final status is Processed; it is Queued when
 * printed quantities fall short or on I/O, application or cancellation errors, and Error for other
 * failures. The status is committed at the end and the printer queue is woken.
 */
using System;
using System.IO;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.Library.Domain {
    public abstract class ProcessOrderEnvelopeJob : Job {

        /// <summary>
        /// Only the key is held, so the envelope is loaded fresh in the job's own session each time
        /// it runs.
        /// </summary>
        private readonly object orderEnvelopeKey;

        protected abstract void ProcessOrderEnvelope(OrderEnvelope orderEnvelope);

        public ProcessOrderEnvelopeJob(object orderEnvelopeKey) {
            this.orderEnvelopeKey = orderEnvelopeKey;
        }

        /// <summary>
        /// Subclasses override these two flags to skip page creation or to require printed
        /// quantities to match before the envelope counts as processed.
        /// </summary>
        protected virtual bool SupportsPageCreation { get { return true; } }

        protected virtual bool SupportsPrintedQuantity { get { return false; } }

        protected override void OnExecute() {
            using (var workingSession = new UnitOfWork()) {
                var orderEnvelope = workingSession.GetObjectByKey<OrderEnvelope>(orderEnvelopeKey);
                try {
                    if (orderEnvelope.Status != OrderEnvelopeStatus.Queued) {
                        Logger.Info("Busta saltata per stato non valido", LogParams.Add("Status", orderEnvelope.Status));
                        // Returning here leaves the using block, so neither the final commit nor
                        // the printer queue wake-up runs.
                        return;
                    }
                    orderEnvelope.Status = OrderEnvelopeStatus.Processing;
                    // Stores Processing before any page work starts.
                    workingSession.CommitChanges();

                    PreProcessOrderEnvelope(orderEnvelope);
                    ProcessOrderEnvelope(orderEnvelope);

                    var myOrderLines = orderEnvelope.OrderLinesInThisEnvelope;
                    bool isCompleted = true;
                    // Any page with Quantity different from PrintedQuantity sends the envelope
                    // back to Queued; for example, Quantity 3 with PrintedQuantity 2.
                    if (SupportsPrintedQuantity) {
                        foreach (var ol in myOrderLines) {
                            var pages = ol.Pages;
                            foreach (var page in pages) {
                                if (page.Quantity != page.PrintedQuantity) {
                                    isCompleted = false;
                                }
                            }
                        }
                    }

                    if (isCompleted) {
                        orderEnvelope.Status = OrderEnvelopeStatus.Processed;
                    }
                    else {
                        orderEnvelope.Status = OrderEnvelopeStatus.Queued;
                    }
                }
                catch (IOException ex) {
                    orderEnvelope.Status = OrderEnvelopeStatus.Queued;
                    orderEnvelope.ProcessError = ex.ToString();
                    Logger.Error("IOException => busta messa in pausa", ex);
                }
                catch (ApplicationException ex) {
                    orderEnvelope.Status = OrderEnvelopeStatus.Queued;
                    orderEnvelope.ProcessError = ex.ToString();
                    Logger.Error("ApplicationException => busta messa in pausa", ex);
                }
                catch (JobCancelledException) {
                    // Cancellation requeues the envelope without recording a process error.
                    orderEnvelope.Status = OrderEnvelopeStatus.Queued;
                }
                catch (Exception ex) {                    
                    // CommonUtils.CollectGC runs first for every unexpected exception, before the
                    // exception type is checked.
                    CommonUtils.CollectGC();

                    // On the first OutOfMemoryException or ArgumentException for an order, the
                    // order is flagged, requeued and committed, then the application shuts down
                    // with exit code 1; the return skips the later commit and the wake-up. Once
                    // the flag is set, a repeat falls through to Error.
                    if (ex is OutOfMemoryException || ex is ArgumentException) { 
                        if(orderEnvelope.Order.OutOfMemoryException == false) {
                            orderEnvelope.Order.OutOfMemoryException = true;
                            orderEnvelope.Status = OrderEnvelopeStatus.Queued;
                            workingSession.CommitChanges();
                            Logger.Error("Riavvio del programma in seguito ad OutOfMemoryException", ex);
                            Application.Current.Dispatcher.Invoke(new Action(() => {
                                Application.Current.Shutdown(1);
                            }));
                            return;
                        }
                    }

                    Logger.Error(ex);
                    orderEnvelope.Status = OrderEnvelopeStatus.Error;
                    orderEnvelope.ProcessError = ex.ToString();
                }
                workingSession.CommitChanges();
            }
            Components.PrinterQueue.Instance.WakeUp();
        }

        /// <summary>
        /// For each line, creates pages only when the line has none, composes every page when the
        /// profile asks for it, and throws OrderException on the first composition error when the
        /// profile checks for errors.
        /// </summary>
        private void PreProcessOrderEnvelope(OrderEnvelope envelope) {
            foreach (var orderLine in envelope.OrderLinesInThisEnvelope) {
                CheckStatus();
                if (SupportsPageCreation == true) {
                    if (orderLine.Pages.Count == 0) {
                        orderLine.CreatePages();
                    }

                    if (envelope.OutputProfile.ComposeAllPagesBeforeProcess) {
                        foreach (var orderPage in orderLine.Pages) {
                            CheckStatus();
                            orderPage.Compose();
                            if (envelope.OutputProfile.CheckCompositionErrorsBeforeProcess && orderPage.HasCompositionError) {
                                throw new OrderException("L'ordine contiene pagine con errori");
                            }
                        }
                    }
                }
            }
        }

    }
}
