// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; Exchange is a server and no package is served):
// a client of the in-memory Exchange, where each user (the service's credentials) has a mailbox of calendar items and
// tasks kept for the life of the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class ExchangeService
    {
        public WebCredentials Credentials { get; set; }
        public CultureInfo PreferredCulture { get; set; }
        public bool TraceEnabled { get; set; }
        public TraceFlags TraceFlags { get; set; }
        public Uri Url { get; set; }

        /// <summary>
        /// The in-memory Exchange answers for every domain: the EWS URL is the one of the address's domain.
        /// </summary>
        public void AutodiscoverUrl(string emailAddress, Func<string, bool> validateRedirectionUrlCallback)
        {
            // The callback is never called here, unlike EWS, which asks it before following an
            // Autodiscover redirection.
            Url = new Uri("https://" + emailAddress.Substring(emailAddress.IndexOf('@') + 1) + "/EWS/Exchange.asmx");
        }

        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, ItemView view)
        {
            return FindItems(parentFolderName, null, view);
        }

        /// <summary>
        /// The items of the folder that the filter keeps, at most the view's page size, each with all its properties.
        /// </summary>
        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ItemView view)
        {
            var items = Mailbox.Items(parentFolderName).Select(Item.Bind(this)).Where(i => searchFilter == null || searchFilter.Matches(i)).ToList();
            return new FindItemsResults<Item>(items.Take(view.PageSize));
        }

        public void LoadPropertiesForItems(IEnumerable<Item> items, PropertySet propertySet)
        {
            foreach (var item in items)
            {
                item.Load(propertySet);
            }
        }

        internal Mailbox Mailbox
        {
            get { return Mailbox.Of(Credentials == null ? string.Empty : Credentials.User); }
        }
    }
}
