/*
 * Builds a page by running an XSLT stylesheet over an XML document, both held as strings, and
 * sends the result as text/html. The stylesheet is parsed and compiled again on every Produce
 * call. The output is collected in a StringWriter and then encoded as UTF-8 by WriteResponse.
 */
using System.IO;
using System.Net;
using System.Xml;
using System.Xml.Xsl;

namespace ValnoRa.Base.Components
{
    public class WebSiteXsltTransformationPageProducer : WebSitePageProducer
    {
        private readonly string xmlContent;
        private readonly string xsltContent;

        public WebSiteXsltTransformationPageProducer(string xmlContent, string xsltContent)
        {
            this.xmlContent = xmlContent;
            this.xsltContent = xsltContent;
        }

        public override void Produce(HttpListenerResponse response)
        {
            XslCompiledTransform xct = new XslCompiledTransform();

            using (XmlReader xr = XmlReader.Create(new StringReader(this.xsltContent)))
            {
                xct.Load(xr);

                using (StringWriter results = new StringWriter())
                {
                    using (XmlReader xrIn = XmlReader.Create(new StringReader(this.xmlContent)))
                    {
                        // No argument list is passed, so the stylesheet's parameters keep their
                        // declared defaults.
                        xct.Transform(xrIn, null, results);
                    }

                    WriteResponse(response, "text/html", results.ToString());
                }
            }
        }
    }
}
