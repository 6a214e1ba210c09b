/*
 * Uploads pending events to the remote service one at a time. Each event is marked as uploaded and
 * committed right after its call, so events already sent stay marked if a later call throws.
 */
using System;
using System.IO.Compression;
using System.Xml.Serialization;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.WebReferences;
using System.Xml;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using System.Linq;
using System.ServiceModel;
using ValnoRa.DiLand.WindowsApp.InTouchService;

namespace ValnoRa.DiLand.WindowsApp.Jobs
{
    public class UpdateInTouchServiceJob : Job
    {
        protected override void OnExecute()
        {
            using (var uow = new UnitOfWork())
            {
                var events = InTouchEvent.GetEventsToUpload(uow);
                if (events.Count > 0)
                {
                	var timeout = TimeSpan.FromSeconds(10);
                	var defaultMaxValue = Int32.MaxValue;
                    var address = new EndpointAddress("http://service.example/WS/InTouchService.asmx");
                    // Every timeout is 10 seconds, message and buffer limits and reader quotas are
                    // raised to Int32.MaxValue, and XML depth is capped at 32.
                    var binding = new BasicHttpBinding(){ReceiveTimeout = timeout, OpenTimeout = timeout, SendTimeout = timeout, CloseTimeout = timeout, MaxBufferSize = defaultMaxValue, MaxBufferPoolSize = defaultMaxValue, MaxReceivedMessageSize = defaultMaxValue, ReaderQuotas = new XmlDictionaryReaderQuotas(){MaxDepth = 32, MaxStringContentLength = defaultMaxValue, MaxArrayLength = defaultMaxValue, MaxBytesPerRead = defaultMaxValue, MaxNameTableCharCount = defaultMaxValue}};
                    var service = new InTouchServiceSoapClient(binding, address);
                    // The loop walks a list copy of the events, so setting Uploaded cannot alter
                    // the sequence being iterated.
                    foreach(var it in events.ToList())
                    {
                        service.RegisterEvent(it.Details);
                        it.Uploaded = true;
                        uow.CommitChanges();
                    }
                }
            }
        }
    }
}
