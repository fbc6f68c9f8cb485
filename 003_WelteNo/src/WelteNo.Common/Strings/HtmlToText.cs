/*
 * Turns HTML, read from a file path or from a string, into plain text by walking the
 * HtmlAgilityPack node tree depth-first and writing to a TextWriter. Both entry points parse into
 * an HtmlDocument and pass its root to ConvertTo, which recurses through ConvertContentTo for each
 * child, so the output keeps document order.
 */
using HtmlAgilityPack;
using System;
using System.IO;
using System.Web;
using System.Web.UI;

namespace WelteNo.Common.Strings
{
    public class HtmlToText
    {
        public HtmlToText()
        {
        }

        /// <summary>
        /// The path is handed to HtmlDocument.Load, so it names a file to read rather than markup;
        /// ConvertHtml takes an HTML string instead.
        /// </summary>
        public string Convert(string path)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.Load(path);

            StringWriter sw = new StringWriter();
            ConvertTo(doc.DocumentNode, sw);
            sw.Flush();
            return sw.ToString();
        }

        public string ConvertHtml(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            StringWriter sw = new StringWriter();
            ConvertTo(doc.DocumentNode, sw);
            sw.Flush();
            return sw.ToString();
        }

        private void ConvertContentTo(HtmlNode node, TextWriter outText)
        {
            foreach (HtmlNode subnode in node.ChildNodes)
            {
                ConvertTo(subnode, outText);
            }
        }

        /// <summary>
        /// Comments and the contents of script and style produce nothing, and only br and p add
        /// line breaks. For example, "&lt;p&gt;a&lt;br&gt;b&lt;/p&gt;&lt;p&gt;c&lt;/p&gt;" gives
        /// "a", newline, "b", newline, "c", newline.
        /// </summary>
        public void ConvertTo(HtmlNode node, TextWriter outText)
        {
            string html;
            switch (node.NodeType)
            {
                case HtmlNodeType.Comment:
                    break;

                case HtmlNodeType.Document:
                    ConvertContentTo(node, outText);
                    break;

                case HtmlNodeType.Text:
                    // script and style must not be output
                    string parentName = node.ParentNode.Name;
                    if ((parentName == "script") || (parentName == "style"))
                        break;

                    // get text
                    html = ((HtmlTextNode)node).Text;

                    // is it in fact a special closing node output as text?
                    if (HtmlNode.IsOverlappedClosingElement(html))
                        break;

                    // check the text is meaningful and not a bunch of whitespaces
                    if (html.Trim().Length > 0)
                    {
                        // After entity decoding the text is written untrimmed, and neighbouring
                        // text nodes get no separator between them.
                        outText.Write(HtmlEntity.DeEntitize(html));
                    }
                    break;

                case HtmlNodeType.Element:
                    switch (node.Name)
                    {
                        case "br":
                            // The break is written before any children of the element are visited.
                            outText.Write(Environment.NewLine);
                            break;
                    }

                    if (node.HasChildNodes)
                    {
                        ConvertContentTo(node, outText);
                    }

                    switch (node.Name)
                    {
                        // A paragraph's newline is written only after all of its content.
                        case "p":
                            outText.Write(Environment.NewLine);
                            break;
                    }
                    break;
            }
        }
    }
}
