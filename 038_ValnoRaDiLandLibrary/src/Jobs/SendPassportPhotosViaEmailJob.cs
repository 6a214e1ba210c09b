using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Sends the passport photos prepared by PrepareSendPassportPhotosViaEmailJob to the end user's
    /// address through the e-mail service.
    /// </summary>
    public class SendPassportPhotosViaEmailJob : Job
    {
        private readonly object orderKey;
        private readonly string from;
        private readonly string subject;
        private readonly string body;

        public SendPassportPhotosViaEmailJob(object orderKey, string from, string subject, string body)
        {
            this.orderKey = orderKey;
            this.from = from;
            this.subject = subject;
            this.body = body;
        }

        public override bool CancellationSupported
        {
            get { return false; }
        }

        public override bool ProgressSupported
        {
            get { return false; }
        }

        protected override void OnExecute()
        {
            using (var session = new Session())
            {
                var order = session.GetObjectByKey<Order>(orderKey);
                var files = PrepareSendPassportPhotosViaEmailJob.GetDirectory(order);
                var data = new XElement("Data",
                    new XAttribute("From", from),
                    new XAttribute("To", order.EndUserEmail ?? string.Empty),
                    new XAttribute("Subject", subject),
                    new XAttribute("Body", body),
                    files.Exists ? files.GetDirectories().SelectMany(x => x.GetFiles()).Concat(files.GetFiles()).Select(x => new XElement("File", x.FullName)) : null);
                CommonUtils.SendEmail(data);
            }
        }
    }
}
