/*
 * Checks for the web's list titled Workflow History and adds one item to it per logged outcome.
 * Each call runs its own round trip to SharePoint through the web's context.
 */
using System.Linq;
using Microsoft.SharePoint.Client;

namespace WelteNo.Common
{
    /// <summary>
    /// Writes what a social action did to the site's workflow history list.
    /// </summary>
    public class PersonalFeed
    {
        private const string HistoryListTitle = "Workflow History";

        private readonly Web web;

        public PersonalFeed(Web web)
        {
            this.web = web;
        }

        public bool CheckIfListExists()
        {
            var lists = web.Lists;
            web.Context.Load(lists);
            web.Context.ExecuteQuery();
            // All lists of the web are loaded before this comparison, which is exact and
            // case-sensitive.
            return lists.Any(l => l.Title == HistoryListTitle);
        }

        public void LogToWorkflowHistoryList(string outcome)
        {
            var item = web.Lists.GetByTitle(HistoryListTitle).AddItem(new ListItemCreationInformation());
            // An outcome over 255 characters keeps only its first 255; a 300-character outcome
            // loses its last 45.
            item["Title"] = outcome.Length > 255 ? outcome.Substring(0, 255) : outcome;
            item.Update();
            web.Context.ExecuteQuery();
        }
    }
}
