/*
 * Uploads pending InTouch events to a SOAP web service and marks each one as uploaded. The events
 * come from InTouchEvent.GetEventsToUpload through a unit of work that is disposed at the end of
 * the run. The client is built only when there is something to send.
 */
namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    using DevExpress.Xpo;
    using ValnoRa.Base.IO;
    using ValnoRa.Base.Jobs;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.WindowsApp.InTouchService;
    using System;
    using System.Linq;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Xml;

    public class UpdateInTouchServiceJob : Job
    {
        #region Base Class Overrides

        protected override void OnExecute()
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                var eventsToUpload = InTouchEvent.GetEventsToUpload(unitOfWork);
                if (eventsToUpload.Count > 0)
                {
                    // Every timeout is 10 seconds and every size limit is Int32.MaxValue, except
                    // the reader depth, which is 32.
                    TimeSpan timeSpan = TimeSpan.FromSeconds(10);
                    Int32 bufferSize = Int32.MaxValue;
                    EndpointAddress address = new EndpointAddress("http://intouch.example/WS/InTouchService.asmx");
                    BasicHttpBinding httpBinding = new BasicHttpBinding
                    {
                        ReceiveTimeout = timeSpan,
                        OpenTimeout = timeSpan,
                        SendTimeout = timeSpan,
                        CloseTimeout = timeSpan,
                        MaxBufferSize = bufferSize,
                        MaxBufferPoolSize = bufferSize,
                        MaxReceivedMessageSize = bufferSize,
                        ReaderQuotas = new XmlDictionaryReaderQuotas
                        {
                            MaxDepth = 32,
                            MaxStringContentLength = bufferSize,
                            MaxArrayLength = bufferSize,
                            MaxBytesPerRead = bufferSize,
                            MaxNameTableCharCount = bufferSize
                        }
                    };
                    InTouchServiceSoapClient client = new InTouchServiceSoapClient(httpBinding, address);
                    // The loop iterates a copy of the pending events. Each event is committed
                    // right after its call succeeds, so if an exception stops the run, earlier
                    // events are already marked while the failing event and later ones stay
                    // pending for the next run.
                    foreach (InTouchEvent eventToUpload in eventsToUpload.ToList())
                    {
                        client.RegisterEvent(eventToUpload.Details);
                        eventToUpload.Uploaded = true;
                        unitOfWork.CommitChanges();
                    }
                }
            }
        }

        #endregion Base Class Overrides
    }
}
