/*
 * Writes trace messages to the SharePoint ULS log under one diagnostics area named by the product
 * title. The area has an information category and an error category.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace FenmeBex.Activities.HWE2013
{
    public class LogULS : SPDiagnosticsServiceBase
    {
        string _productTitle = "";
        string _categoryName = "Common";
        /// <summary>
        /// This differs from _categoryName only by a trailing space, which keeps the two category
        /// names distinct as lookup keys.
        /// </summary>
        string _errorCategoryName = "Common ";

        public LogULS(string productTitle)
            : base(productTitle, SPFarm.Local)
        {
            _productTitle = productTitle;
        }
        /// <summary>
        /// Supplies the area and categories that WriteInformation and WriteError look up by name
        /// through Areas. The names used here must match those lookups.
        /// </summary>
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            var areas = new List<SPDiagnosticsArea>()
            {
                new SPDiagnosticsArea(
                    _productTitle,
                    new List<SPDiagnosticsCategory>
                {
                    new SPDiagnosticsCategory(_categoryName, TraceSeverity.Monitorable, EventSeverity.Information ),
                    new SPDiagnosticsCategory(_errorCategoryName, TraceSeverity.High, EventSeverity.Error)
                })
            };
            return areas;
        }

        public void WriteInformation(string messageToWrite)
        {
            WriteTrace(0, Areas[_productTitle].Categories[_categoryName], TraceSeverity.Monitorable, messageToWrite, new object[] { messageToWrite });
        }


        public void WriteError(string messageToWrite)
        {
            WriteTrace(0, Areas[_productTitle].Categories[_errorCategoryName], TraceSeverity.High, messageToWrite, new object[] { messageToWrite });
        }
    }
}
