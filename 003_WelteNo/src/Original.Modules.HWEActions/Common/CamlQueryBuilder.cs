/*
 * Turns a caller's CAML Where fragment into a CamlQuery whose ViewXml is a complete View element.
 * CreateQueryFromWhereString first parses the fragment to reject malformed XML. ValidateAndFixCaml
 * then re-parses it, requires the first element to be Where, and rewrites each FieldRef Name to
 * the internal name of a matching list field. WrapIntoViewXml adds the scope, a FileRef-only
 * ViewFields and a row limit capped by PageSize. Diagnostics go to WriteToLog subscribers, and
 * failures surface as HweException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using System.Xml;

namespace WelteNo.Common.Lists
{
    /// <summary>
    /// Класс для формирования объекта CamlQuery на основе введённых данных и результатов его работы: например, обработанных исключений.
    /// </summary>
    public class CamlQueryBuilder : ICanWriteToLog
    {
        public CamlQueryBuilder()
        {
            // PageSize defaults to 100 and is both the cap and the fallback for the row limit in
            // WrapIntoViewXml.
            PageSize = 100;
        }
        public int PageSize { get; set; }
        /// <summary>
        /// Raised through OnWriteToLog with quotation-mark diagnostics and field-name replacement
        /// notices.
        /// </summary>
        public event EventHandler<WriteToLogEventArgs> WriteToLog;
        public event EventHandler<WriteToLogEventArgs> WriteToServerLog;

        /// <summary>
        /// Проверяет CAML-запрос на валидность и пишет логи об ошибках.
        /// </summary>
        /// <param name="xml"></param>
        protected void ValidateXml(string xml)
        {
            try
            {
                // The synthetic root lets a fragment with several top-level elements still form
                // one document, e.g. "<Where/><OrderBy/>". Null or empty input becomes
                // "<root></root>" and passes.
                new XmlDocument().LoadXml("<root>" + xml + "</root>");
            }
            catch (Exception ex)
            {
                // Only the parser's message is carried over; the original exception is not
                // attached as an inner exception.
                throw new HweException("CAML query contains invalid XML. " + ex.Message);
            }
        }

        /// <summary>
        /// Проверяет CAML-запрос на фигню типа неверных кавычек и пробует их починить (сопособом типа "сделаю как лучше, а оно выйдет как всегда").
        /// </summary>
        /// <param name="whereXml"></param>
        /// <param name="availableFields"></param>
        /// <returns></returns>
        protected string ValidateAndFixCaml(string whereXml, IEnumerable<Field> availableFields)
        {
            var doc = new XmlDocument();
            // The same root wrapping is used here, and it is stripped again through InnerXml at
            // the end.
            whereXml = "<root>" + whereXml + "</root>";

            try
            {
                doc.LoadXml(whereXml);
            }
            catch (Exception ex)
            {
                // This only runs after a parse failure. It finds elements whose Name attribute
                // opens with a curly quote or backtick, which XML cannot accept as an attribute
                // delimiter.
                var regex = new Regex("<[^<]+\\sName\\s*=\\s*[’“‘`][^>]+>", RegexOptions.Multiline | RegexOptions.Compiled);
                var matches = regex.Matches(whereXml);
                foreach (Match match in matches)
                {
                    OnWriteToLog("Expression contains invalid quotation marks: " + match.Value);
                }
                if (matches.Count > 0)
                {
                    OnWriteToLog("Please, use straight single quotation mark ' or straigt double quotation mark \" to specify attribute's value.");
                }
                // The method throws whether or not any match was found; the log lines only explain
                // the likely cause.
                throw new HweException("The specified CAML query has invalid format. " + ex.Message);
            }

            var rootNode = doc.FirstChild;

            // Only the first child is checked, so later siblings such as OrderBy pass through.
            // Null or empty input fails here because root has no children.
            if (rootNode.FirstChild == null || rootNode.FirstChild.LocalName != "Where")
            {
                throw new HweException("The CAML query must begin with <Where>.");
            }
            // Maps each original Name to its resolved internal name, case-insensitively. Repeated
            // references to the same field reuse the result without another lookup or log line.
            var replacedFieldNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (XmlNode fldRef in doc.SelectNodes("//FieldRef"))
            {
                var fldName = fldRef.Attributes["Name"];
                // A FieldRef without a Name attribute, or with an empty one, is left untouched.
                if (fldName != null && !string.IsNullOrEmpty(fldName.Value))
                {
                    var key = fldName.Value;

                    if (replacedFieldNames.ContainsKey(key))
                    {
                        fldName.Value = replacedFieldNames[key];
                    }
                    else
                    {
                        //пробуем распарсить

                        Field fld = null;

                        //по internalName.
                        fld = availableFields.FirstOrDefault(f => f.InternalName.Equals(key, StringComparison.OrdinalIgnoreCase));

                        // An internal-name match that ignores case only normalises casing, e.g.
                        // "title" becomes "Title", and is not logged.
                        if (fld != null)
                        {
                            fldName.Value = fld.InternalName;
                            replacedFieldNames.Add(key, fld.InternalName);
                        }
                        else
                        {
                            //по UrlDecode(имя)
                            fld = availableFields.FirstOrDefault(f => f.InternalName.Equals(HttpUtility.UrlDecode(key), StringComparison.OrdinalIgnoreCase));

                            // The second attempt compares the URL-decoded name, e.g. "Due%5FDate"
                            // decodes to "Due_Date".
                            if (fld != null)
                            {
                                fldName.Value = fld.InternalName;
                                replacedFieldNames.Add(key, fld.InternalName);
                                OnWriteToLog($"Field name '{key}' has been replaced with '{fldName.Value}'.");
                            }
                            else {
                                //произвести замену title->internalname

                                fld = availableFields.FirstOrDefault(f => f.Title.Equals(key, StringComparison.OrdinalIgnoreCase));

                                // The third attempt matches the display title. If several fields
                                // share that title, the first one in availableFields wins.
                                if (fld != null)
                                {
                                    fldName.Value = fld.InternalName;
                                    replacedFieldNames.Add(key, fld.InternalName);
                                    OnWriteToLog($"Field name '{key}' has been replaced with its internal name '{fldName.Value}'.");
                                }
                                else
                                {
                                    // An unresolved name keeps its written value, and no exception
                                    // is raised.
                                    OnWriteToLog($"Could not find field '{key}' on the list.");
                                }
                            }
                        }
                    }
                }
            }
            // Returns the fragment without the synthetic root. Because it is reserialised by
            // XmlDocument, formatting may differ from the input, e.g. attribute quotes become
            // double quotes.
            return rootNode.InnerXml;
        }

        /// <summary>
        /// Создаёт объект CamlQuery из строки условия и разнообразных входных и выходных данных
        /// </summary>
        /// <param name="whereXml"></param>
        /// <param name="scope"></param>
        /// <param name="rowLimit"></param>
        /// <param name="availableListFields"></param>
        /// <returns></returns>
        public CamlQuery CreateQueryFromWhereString(string whereXml, ViewScope scope, int rowLimit, IEnumerable<Field> availableListFields)
        {
            // Malformed input throws here with the parser message, before ValidateAndFixCaml can
            // log its quotation-mark diagnostics.
            ValidateXml(whereXml);
            whereXml = ValidateAndFixCaml(whereXml, availableListFields);
            return new CamlQuery() { ViewXml = WrapIntoViewXml(scope, whereXml, rowLimit) };
        }

        /// <summary>
        /// Оборачивает CAML в тег View (чего не требуется, если в SP2013 client object model)
        /// </summary>
        /// <param name="scope">Область поиска по папке SP</param>
        /// <param name="whereXml">Строка сформированного CAML-запроса</param>
        /// <param name="rowLimit">Ограничение количетсва найденных строк для возврата</param>
        /// <returns>Обёрнутый строкой View CAML-запрос</returns>
        protected string WrapIntoViewXml(ViewScope scope, string whereXml, int rowLimit)
        {
            // With PageSize 100: 500 becomes 100, 40 stays 40, and 0 becomes 100. A negative value
            // passes both Min and the zero check unchanged.
            rowLimit = Math.Min(rowLimit, PageSize);
            if (rowLimit == 0)
            {
                rowLimit = PageSize;
            }

            var fieldXml = new StringBuilder();
            // Only FileRef is requested, so the returned items carry just their server-relative
            // URL among the view fields.
            fieldXml.Append("<FieldRef Name=\"FileRef\" />");

            var viewXml = new StringBuilder();
            // The enum's name is written as text, e.g. ViewScope.RecursiveAll becomes
            // "RecursiveAll".
            viewXml.AppendFormat("<View Scope=\"{0}\">", scope);

            // The fragment is inserted verbatim, so it must already be well-formed; the earlier
            // parses ensure that.
            viewXml.AppendFormat("<Query>{0}</Query>", whereXml);
            viewXml.AppendFormat("<ViewFields>{0}</ViewFields>", fieldXml.ToString());
            viewXml.AppendFormat("<RowLimit>{0}</RowLimit>", rowLimit);
            viewXml.Append("</View>");
            return viewXml.ToString();
        }

        /// <inheritdoc />
        protected void OnWriteToLog(string message)
        {
            // With no subscriber the message is silently dropped.
            WriteToLog?.Invoke(this, new WriteToLogEventArgs(message));
        }

        /// <inheritdoc />
        protected void OnWriteToServerLog(string message)
        {
            WriteToServerLog?.Invoke(this, new WriteToLogEventArgs(message));
        }
    }
}
