/*
 * Applies an XSLT stylesheet, passed in Query, to an XML string and returns the transformed
 * output. The stylesheet is compiled first, so an invalid one fails before the document is parsed.
 * The source is loaded through XmlHelper, and the result is written to a string with no parameters
 * passed to the stylesheet.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Xsl;
using System.Xml;
using System.IO;
using FenmeBex.Activities.Common;
using WelteNo.Common.Development;

namespace WelteNo
{
    public class TransformXmlInput : WFActionInput
    {
        public String Xml { get; set; }
        public String Query { get; set; }
    }

    public class TransformXmlOutput : WFActionOutput
    {
        public String OutputValue { get; set; }
    }

    [WFAction(ID = "{4D3ABF4A-C075-4515-BCFF-B09A47F20B7C}")]
    public class TransformXml : DirectActionWF<TransformXmlInput, TransformXmlOutput>
    {
        public String Xml { get; protected set; }
        public String Query { get; protected set; }

        public TransformXml(TransformXmlInput input) : base(input) {
            Xml = input.Xml;
            Query = input.Query;
        }

        protected void ValidateArguments()
        {
            if (String.IsNullOrEmpty(Query))
            {
                Query = "/";
            }
        }

        protected override async Task<TransformXmlOutput> ActionBody()
        {
            ValidateArguments();

            var xslCompiledTransform = new XslCompiledTransform();

            using (var stringReader = new StringReader(Query))
            using (var xmlReader = XmlReader.Create(stringReader))
            {
                try
                {
                    xslCompiledTransform.Load(xmlReader);
                }
                catch (Exception)
                {
                    // Any load error, including a reader parse error, is reported with this fixed
                    // message.
                    throw new Exception("XSLT specified is invalid.");
                }
            }

            var xmlHelper = new XmlHelper();
            var navigator = xmlHelper.CreateXmlDocument(Xml).CreateNavigator();

            var sb = new StringBuilder();

            // ConformanceLevel.Auto lets the writer accept fragment or text output as well as a
            // full document.
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Auto }))
            {
                // The writer is disposed at the end of the using block, which flushes all output
                // into sb before sb is read.
                xslCompiledTransform.Transform(navigator, new XsltArgumentList(), writer);
            }

            WriteToLog("XML document has been transformed.");

            return new TransformXmlOutput()
            {
                Succeded = true,
                OutputValue = sb.ToString()
            };

        }

    }
}
