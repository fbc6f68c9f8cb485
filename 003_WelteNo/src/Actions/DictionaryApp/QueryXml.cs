/*
 * Evaluates an XPath expression against an XML string and returns the selected nodes as text. An
 * empty expression defaults to '/', and XmlHelper then rewrites the expression for the default
 * namespace and resolves it with its namespace manager. Each selected node is rendered according
 * to OutputFormat, and the results are joined by newlines.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.Development;
using System.Xml.XPath;

namespace WelteNo
{
    public class QueryXmlInput : WFActionInput
    {
        public String Xml { get; set; }
        public String Query { get; set; }
        public Int32 OutputFormat { get; set; }
    }

    public class QueryXmlOutput : WFActionOutput
    {
        public String OutputValue { get; set; }
    }

    [WFAction(ID = "{95565D31-0EB1-48F9-B90C-DA0301D39C22}")]
    public class QueryXml : DirectActionWF<QueryXmlInput, QueryXmlOutput>
    {
        public String Xml { get; protected set; }
        public String Query { get; protected set; }
        public Int32 OutputFormat { get; protected set; }

        public QueryXml(QueryXmlInput input) : base(input) {
            Xml = input.Xml;
            Query = input.Query;
            OutputFormat = input.OutputFormat;
        }

        protected void ValidateArguments()
        {
            if (String.IsNullOrEmpty(Query))
            {
                // '/' selects the document root, so an empty query returns the whole document.
                Query = "/";
            }
        }

        protected override async Task<QueryXmlOutput> ActionBody()
        {
            ValidateArguments();

            var sb = new StringBuilder();

            var xmlHelper = new XmlHelper();
            var navigator = xmlHelper.CreateXmlDocument(Xml).CreateNavigator();
            Query = xmlHelper.FixupXpathExpressionWithDefaultNamespace(Query);
            XPathNodeIterator navigatorSelected = navigator.Select(Query, xmlHelper._xmlns);

            foreach (XPathNavigator nav in navigatorSelected)
            {
                // A separator is added only once text exists. Results 'a' and 'b' give 'a', a
                // newline, then 'b', but an empty first result adds no line break before the
                // second.
                if (sb.Length != 0) sb.AppendLine();

                // 0 gives the text value, 1 the inner XML and 2 the outer XML; any other code
                // appends nothing.
                switch (OutputFormat)
                {
                    case 0: //value
                        sb.Append(nav.Value);
                        break;

                    case 1: //innerXml
                        sb.Append(nav.InnerXml);
                        break;

                    case 2: //outerXml
                        sb.Append(nav.OuterXml);
                        break;
                }

            }

            WriteToLog("XML node value has been obtained.");

            return new QueryXmlOutput()
            {
                Succeded = true,
                OutputValue = sb.ToString()
            };

        }

    }
}
