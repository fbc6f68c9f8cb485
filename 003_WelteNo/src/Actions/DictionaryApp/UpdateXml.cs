/*
 * Edits the nodes that an XPath expression selects in an XML string and returns the updated
 * document. The query gets the same '/' default and namespace fixup as in QueryXml, and all
 * matches are collected first. Each match is changed according to UpdateType, and the whole
 * document is serialized without an XML declaration.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using System.Xml;
using System.Xml.XPath;
using System.IO;
using WelteNo.Common.Development;

namespace WelteNo
{
    public class UpdateXmlInput : WFActionInput
    {
        public String Xml { get; set; }
        public String Query { get; set; }
        public Int32 UpdateType { get; set; }
        public String InputValue { get; set; }

    }

    public class UpdateXmlOutput : WFActionOutput
    {
        public String OutputValue { get; set; }
    }

    [WFAction(ID = "{54DFF955-1AEC-4070-9A32-A0CEE7B89F6F}")]
    public class UpdateXml : DirectActionWF<UpdateXmlInput, UpdateXmlOutput>
    {
        public String Xml { get; protected set; }
        public String Query { get; protected set; }
        public Int32 UpdateType { get; protected set; }
        public String InputValue { get; protected set; }

        public UpdateXml(UpdateXmlInput input) : base(input) {
            Xml = input.Xml;
            Query = input.Query;
            UpdateType = input.UpdateType;
            InputValue  = input.InputValue;
        }

        protected void ValidateArguments()
        {
            if (String.IsNullOrEmpty(Query))
            {
                // An empty query becomes '/', the document root.
                Query = "/";
            }
        }

        protected override async Task<UpdateXmlOutput> ActionBody()
        {
            ValidateArguments();

            XmlHelper xmlHelper = new XmlHelper();
            XmlDocument doc = xmlHelper.CreateXmlDocument(Xml);

            Query = xmlHelper.FixupXpathExpressionWithDefaultNamespace(Query);

            var navigator = doc.CreateNavigator();
            // Copying to an array finishes the selection before any edit, so changes to the
            // document do not affect which nodes are visited.
            XPathNavigator[] nodes = navigator.Select(Query, xmlHelper._xmlns).OfType<XPathNavigator>().ToArray();

            foreach(var node in nodes)
            {
                // 0 replaces the node's content with InputValue as text; 1 parses InputValue as
                // XML and appends it as the last child; any other code leaves the nodes unchanged.
                switch (UpdateType)
                {
                    case 0:
                        //replace
                        node.SetValue(InputValue);
                        break;
                    case 1:
                        //inner xml
                        node.AppendChild(InputValue);
                        break;
                }
            }

            var sb = new StringBuilder();
            using (var sw = new StringWriter(sb))
            {
                // Disposing the XmlWriter flushes the saved document through the StringWriter into
                // sb.
                using (XmlWriter writer = XmlWriter.Create(sw, new XmlWriterSettings() { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Auto }))
                {
                    doc.Save(writer);
                }
            }

            WriteToLog("XML document has been updated.");

            return new UpdateXmlOutput()
            {
                Succeded = true,
                OutputValue = sb.ToString()
            };

        }

    }
}
