/*
 * Sends queued email payloads on a background worker and retries failures until an attempt limit
 * or a time limit is passed. Enqueue wraps each XElement in a queue item, adds it under the lock
 * and wakes the worker. OnInvoke drains the queue and calls the supplied sendEmail delegate for
 * each item still within its limits. A failed send puts the item back at the tail with its attempt
 * count raised, then pauses two seconds.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Linq;

using ValnoRa.Base.Workers;

namespace ValnoRa.DiLand.Library.Components
{
    // EmailPhotoSourceUnlockEmailSender
    public class EmailPhotoSourceUnlockEmailSender : SleepingWorker
    {
        // EmailPhotoSourceUnlockEmailSenderQueueItem
        internal class EmailPhotoSourceUnlockEmailSenderQueueItem
        {
            // EmailData
            public XElement EmailData
            {
                get;
                set;
            }

            // FirstQueuedOn
            public DateTime FirstQueuedOn
            {
                get;
                set;
            }

            // MaxAttempts
            public int MaxAttempts
            {
                get;
                set;
            }

            // MaxDate
            public DateTime MaxDate
            {
                get;
                set;
            }

            // NumberOfAttempts
            public int NumberOfAttempts
            {
                // Starts at zero and grows by one after each failed send; it is compared with
                // MaxAttempts before every try.
                get;
                set;
            }
        }


        /// <summary>
        /// Shared by Enqueue and OnInvoke, so every access is made while holding locker.
        /// </summary>
        private readonly Queue<object> emails = new Queue<object>();
        /// <summary>
        /// Called outside the lock, so Enqueue is not blocked while a send is in progress; any
        /// exception it throws counts as a failed attempt.
        /// </summary>
        private readonly Action<XElement> sendEmail;
        private object locker = new object();


        // EmailPhotoSourceUnlockEmailSender
        public EmailPhotoSourceUnlockEmailSender(Action<XElement> sendEmail)
        {
            this.sendEmail = sendEmail;
        }

        // Enqueue
        public void Enqueue(XElement email, int maxAttempts, DateTime maxDate)
        {
            // item
            var item = new EmailPhotoSourceUnlockEmailSenderQueueItem { EmailData = email, NumberOfAttempts = 0, FirstQueuedOn = DateTime.Now, MaxAttempts = maxAttempts, MaxDate = maxDate };

            // locker
            lock (locker)
            {
                // emails
                emails.Enqueue(item);
            }

            // WakeUp
            WakeUp();
        }


        // OnInvoke
        protected override void OnInvoke()
        {
            // checkLimits
            Func<EmailPhotoSourceUnlockEmailSenderQueueItem, bool> checkLimits
                // item
                = item =>
                {
                    // MaxAttempts
                    if (item.NumberOfAttempts > item.MaxAttempts)
                    {
                        // The test is strictly greater: with MaxAttempts 2, an item is tried at
                        // counts 0, 1 and 2, three sends in all, and is dropped on the fourth
                        // pass.
                        return false;
                    }

                    // MaxDate
                    if (DateTime.Now > item.MaxDate)
                    {
                        // Items past MaxDate are dropped even if they never failed.
                        return false;
                    }

                    return true;
                };

            // Runs until the queue is seen empty; because failed items are put back, the loop ends
            // only when every item has been sent or dropped by checkLimits.
            while (true)
            {
                // item
                EmailPhotoSourceUnlockEmailSenderQueueItem item = null;

                // locker
                lock (locker)
                {
                    // emails
                    if (emails.Count > 0)
                    {
                        // item
                        item = (EmailPhotoSourceUnlockEmailSenderQueueItem)emails.Dequeue();
                    }
                    else
                    {
                        break;
                    }
                }

                // try/catch
                try
                {
                    // checkLimits
                    if(checkLimits(item))
                    {
                        // sendEmail
                        sendEmail(item.EmailData);
                        // Logger
                        Logger.Info("SendEmail OK");
                    }
                    else
                    {
                        // Logger
                        Logger.Info("SendEmail DELETED");
                    }
                }
                catch (Exception ex)
                {
                    // Logger
                    Logger.Error(ex);

                    // locker
                    lock (locker)
                    {
                        // item
                        item.NumberOfAttempts++;

                        // emails
                        emails.Enqueue(item);
                    }

                    // Logger
                    Logger.Info("SendEmail NOK");

                    // Thread.Sleep
                    Thread.Sleep(2000);
                }
            }
        }
    }
}
