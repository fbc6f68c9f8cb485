/*
 * Writes the same set of field values into every item of a SharePoint list that a CAML query
 * returns. The action requires the query, the list URL and the value specification, and loads the
 * matching items in one round trip. It parses the specification into a field-to-value dictionary
 * through HWEActionsHelper.ValuesFromAction. It then assigns each pair to each item and sends all
 * updates in a second round trip.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Taxonomy;
using System.IO;
using Field = Microsoft.SharePoint.Client.Field;
using Folder = Microsoft.SharePoint.Client.Folder;

namespace WelteNo
{
    public class LoopAndUpdateListItemsInput : WFActionInput
    {
       public string CamlQuery { get; set; }
       public string SpecifiedValues { get; set; }
       public string ListUrl { get; set; }
       public string TokenOrLoginPass { get; set; }

       public LoopAndUpdateListItemsInput()
            : base()
        { }
    }

    public class LoopAndUpdateListItemsOutput : WFActionOutput
    {
        public LoopAndUpdateListItemsOutput()
            : base()
        { }
    }

    [WFAction(ID = "{86A458AB-F4A2-4391-BE05-7AD063B8BB81}")]
    public class LoopAndUpdateListItems : DirectActionWF<LoopAndUpdateListItemsInput, LoopAndUpdateListItemsOutput>, ISPWF
    {
       public string CamlQuery { get; set; }
       public string SpecifiedValues { get; set; }
       public string ListUrl { get; set; }
       public string TokenOrLoginPass { get; set; }

       [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }
        [WFStoreProperty]
        public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty]
        public string LoginPassSharePoint { get; protected set; }


        public LoopAndUpdateListItems(LoopAndUpdateListItemsInput input)
            : base(input)
        {
            CamlQuery = input.CamlQuery;
            ListUrl = input.ListUrl;
            SpecifiedValues = input.SpecifiedValues;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        /// <summary>
        /// All three inputs are required; a blank one throws ParameterEmptyException naming it
        /// before any connection is made.
        /// </summary>
        private void ValidateArguments()
        {
           if (string.IsNullOrWhiteSpace(CamlQuery))
              throw new ParameterEmptyException("CamlQuery");

           if (string.IsNullOrWhiteSpace(ListUrl))
              throw new ParameterEmptyException("ListUrl");

           if (string.IsNullOrWhiteSpace(SpecifiedValues))
              throw new ParameterEmptyException("SpecifiedValues");

        }

        protected override async Task<LoopAndUpdateListItemsOutput> ActionBody()
        {
           ValidateArguments();

           SharePoint SP = SharePoint.Create(ListUrl, TokenOrLoginPass);

           // Вносим данные во все записи списка
           var items = SP.web
               .GetListByUrl(ListUrl)
               .GetItems(new CamlQuery() { ViewXml = CamlQuery });

           SP.Load(items);

           await SP.ExecuteQueryAsync();

           // The parsed values stay strings and are assigned to the items without conversion.
           Dictionary<string, string> specifieddata = HWEActionsHelper.ValuesFromAction(SpecifiedValues);

           // With no matching items the second round trip is skipped entirely.
           if (items.Count > 0)
           {
              foreach (ListItem item in items)
              {
                 foreach (var data in specifieddata)
                 {
                    // Update is queued after each assignment, and the single ExecuteQueryAsync
                    // after the loops commits everything together. So 10 items with 3 values each
                    // still take one request.
                    item[data.Key] = data.Value;
                    item.Update();
                 }
              }

              await SP.ExecuteQueryAsync();
           }

           return new LoopAndUpdateListItemsOutput();
        }
    }
}
