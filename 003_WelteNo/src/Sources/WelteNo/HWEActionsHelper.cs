using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// Reads what the workflow designer hands the list actions.
    /// </summary>
    public static class HWEActionsHelper
    {
        /// <summary>
        /// The field values of the actions' XML, e.g. &lt;Values&gt;&lt;Value Name="Title"&gt;Hello&lt;/Value&gt;&lt;/Values&gt;:
        /// each child element's Name attribute (else its element name) to its text.
        /// </summary>
        public static Dictionary<string, string> ValuesFromAction(string specifiedValues)
        {
            XElement root;
            try
            {
                root = XElement.Parse(specifiedValues);
            }
            catch (System.Xml.XmlException ex)
            {
                throw new ParameterException("The specified values are not valid XML. " + ex.Message, ex);
            }
            return root.Elements().ToDictionary(e => (string)e.Attribute("Name") ?? e.Name.LocalName, e => e.Value);
        }
    }
}
