using System.Xml.Linq;

namespace WelteNo
{
    /// <summary>
    /// A CAML query of an action (a whole &lt;View&gt;, or its &lt;Query&gt; or &lt;Where&gt;) with a row limit.
    /// </summary>
    public class CamlQueryParameter
    {
        public CamlQueryParameter(string camlQuery, int rowLimit)
        {
            CamlQuery = camlQuery;
            RowLimit = rowLimit;
        }

        public string CamlQuery { get; private set; }
        public int RowLimit { get; private set; }

        /// <summary>
        /// The view to run: Where and Query are wrapped in a View searching all folders; a row limit above 0 is kept.
        /// </summary>
        public string ViewXml
        {
            get
            {
                var element = string.IsNullOrWhiteSpace(CamlQuery) ? new XElement("Query") : XElement.Parse(CamlQuery);
                if (element.Name.LocalName == "Where") element = new XElement("Query", element);
                if (element.Name.LocalName == "Query") element = new XElement("View", new XAttribute("Scope", "RecursiveAll"), element);
                if (RowLimit > 0) element.SetElementValue("RowLimit", RowLimit);
                return element.ToString(SaveOptions.DisableFormatting);
            }
        }
    }
}
