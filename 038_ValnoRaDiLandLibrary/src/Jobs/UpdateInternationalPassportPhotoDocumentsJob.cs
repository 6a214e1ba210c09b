using System.IO;
using System.Linq;
using System.Xml.Linq;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Brings the international passport photo documents in line with the passport photos file:
    /// each element of its root with a Country and a Document is that country's document, its
    /// attributes the document's values (measures in millimetres). Documents the operator customized keep their values; a
    /// missing file changes nothing.
    /// </summary>
    public class UpdateInternationalPassportPhotoDocumentsJob : UnitOfWorkJob
    {
        private readonly string passportPhotosFile;

        public UpdateInternationalPassportPhotoDocumentsJob(string passportPhotosFile)
        {
            this.passportPhotosFile = passportPhotosFile;
        }

        protected override void ExecuteIntoUnitOfWork(UnitOfWork uow)
        {
            if (!File.Exists(passportPhotosFile))
                return;
            var documents = new XPCollection<InternationalPassportPhotoDocument>(uow).ToList();
            foreach (var element in XElement.Load(passportPhotosFile).Elements().Where(x => x.Attribute("Country") != null && x.Attribute("Document") != null))
            {
                var country = element.Attribute("Country").Value;
                var name = element.Attribute("Document").Value;
                var document = documents.FirstOrDefault(x => x.Country == country && x.Document == name)
                    ?? new InternationalPassportPhotoDocument(uow) { Country = country, Document = name };
                if (!document.Customized)
                {
                    // The file's measures are in millimetres, as the product templates read them: they go to
                    // the document's ...InMm properties.
                    document.SetPropertiesFromXElement(new XElement(element.Name, element.Attributes().Select(x => document.GetType().GetProperty(x.Name.LocalName + "InMm") != null ? new XAttribute(x.Name.LocalName + "InMm", x.Value) : x)));
                }
            }
        }
    }
}
