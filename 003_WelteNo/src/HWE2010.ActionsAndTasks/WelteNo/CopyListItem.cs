/*
 * Copies the writable field values of one list item into a new item in a target list, as a
 * workflow action. ActionBody opens the primary connection for the target and the secondary
 * connection for the source, so the two sides may use different credentials. It loads the source
 * item and the field metadata of the item's parent list, filters the fields, and builds a map from
 * internal name to value. It then creates the target item, writes every entry and reads the item
 * back, returning its absolute URL in OutputUrl, or an empty string when no FileRef comes back.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.Lists;
namespace WelteNo
{
    /// <summary>
    /// Designer input
    /// </summary>
    public class CopyListItemInput : WFActionInput
    {
        /// <summary>
        /// FileterOrUrl
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "List Item URL", Description = "List Item URL")]
        public string ListItemUrl { get; set; }

        /// <summary>
        /// TargetListUrl
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "Target List URL", Description = "Target List URL")]
        public string TargetListUrl { get; set; }
    	
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        [WFExpressiveProperty("Source Token Or LoginPass")]
        public string SourceTokenOrLoginPass { get; set; }
    	
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        [WFExpressiveProperty("Target Token Or LoginPass")]
        public string TargetTokenOrLoginPass { get; set; }
    }

    /// <summary>
    /// Designer output
    /// </summary>
    public class CopyListItemOutput : WFActionOutput
    {
		/// <summary>
        /// URL of the copied item
        /// </summary>
        public string OutputUrl {  get; set; }
    }
    /// <summary>
    /// Copy List Item
    /// </summary>
    [WFAction(ID = "{0ECF64C1-B203-4604-A232-74A66D1B9589}")]
    public class CopyListItem : DirectActionWF<CopyListItemInput, CopyListItemOutput>, ISPWF
    {
        /// <summary>
        /// FileterOrUrl
        /// </summary>
        public string ListItemUrl {  get; protected set; }

        /// <summary>
        /// TargetListUrl
        /// </summary>
        public string TargetListUrl {  get; protected set; }
        
        /// <summary>
        /// Token to communicate with SharePoint for current list
        /// </summary>
        private SharePoint sourceSP { get; set; }
        
        /// <summary>
        /// Token to communicate with SharePoint for target list
        /// </summary>
        private SharePoint targetSP { get; set; }

        /// <summary>
        /// Token or LoginPass
        /// </summary>
        public string SourceTokenOrLoginPass {  get; protected set; }
        
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        public string TargetTokenOrLoginPass {  get; protected set; }
        
        /// <summary>
        /// Token to communicate with SharePoint.
        /// </summary>
        [WFStoreProperty]
        public string TokenSharePoint {  get; protected set; }

        /// <summary>
        /// Token to communicate with SPAutoLogon.
        /// </summary>
        [WFStoreProperty]
        public string TokenSPAutoLogon {  get; protected set; }
        
        /// <summary>
        /// LoginPass to communicate with SharePoint.
        /// </summary>
        [WFStoreProperty]
        public string LoginPassSharePoint {  get; protected set; }
        
        /// <summary>
        /// designer constructor
        /// </summary>
        public CopyListItem(CopyListItemInput input) : base(input)
        {
            // Source and target credentials are kept as separate values because the item is read
            // and written through two different connections.
            this.TargetListUrl = input.TargetListUrl;
			this.ListItemUrl = input.ListItemUrl;
			this.SourceTokenOrLoginPass = input.SourceTokenOrLoginPass;
			this.TargetTokenOrLoginPass = input.TargetTokenOrLoginPass;
        }
        
        /// <summary>
        /// activity validations
        /// </summary>
        protected void ValidateArguments()
        {
            // Both URLs must be non-blank, but neither is parsed as a URI here, so this step does
            // not check their format.
            if (string.IsNullOrWhiteSpace(ListItemUrl))
            {
                throw new ParameterEmptyException(nameof(this.ListItemUrl));
            }
            if (string.IsNullOrWhiteSpace(TargetListUrl))
            {
                throw new ParameterEmptyException(nameof(this.TargetListUrl));
            }
        }
        
		 /// <summary>
        /// Copy List Item action execution
        /// </summary>
        protected override async Task<CopyListItemOutput> ActionBody()
        {
            ValidateArguments();
            // The primary connection serves the target and the secondary serves the source, and
            // both are disposed when the block ends.
            using (targetSP = this.EnsureSharePoint())
            using (sourceSP = this.EnsureSecondarySharePoint())
            {
                var item = sourceSP.web.GetItemByUrl(ListItemUrl);
                // Fields come from the source item's parent list. Only InternalName, ReadOnlyField
                // and Title are loaded, which is all that the filter and the map below use.
                var fields = item.ParentList.Fields;
                sourceSP.cnt.Load(item);
                sourceSP.cnt.Load(fields, fs => fs.Include(f => f.InternalName, f => f.ReadOnlyField, f => f.Title));
                // One round trip loads both the item values and the field metadata, so the filter
                // and the item[...] reads below run on the client.
                sourceSP.cnt.ExecuteQuery();
                // Read-only fields are left out, along with the fields titled 'Content Type' and
                // 'Version' and the field with internal name 'Attachments', so attachments are not
                // carried over by this copy. The first two are matched by display title, not
                // internal name.
                var copyFields = fields
                                     .Where(f => !f.ReadOnlyField && f.Title != "Content Type" && f.Title != "Version" && f.InternalName != "Attachments")
                                     .ToArray();
                // Internal names are unique within a list, so ToDictionary gets each key once, and
                // each value is whatever the loaded source item holds for that field.
                var map = copyFields.Select(f => new
                                                 {
                                                     key = f.InternalName,
                                                     value = item[f.InternalName]
                                                 })
                                    .ToDictionary(pair => pair.key, pair => pair.value);

                // Values are written by internal name, so the target list is expected to have
                // columns with matching internal names.
                var targetList = targetSP.web.GetListByUrlOrTitle(this.TargetListUrl);
                // Declared outside the lambda so that the created item can be read after the query
                // has run.
                ListItem targetItem = null;
                targetSP.NewQuery().ExecuteQuery(() =>
                {
                    targetItem = targetList.AddItem(new ListItemCreationInformation());
                    foreach (var pair in map) { targetItem[pair.Key] = pair.Value; }
                    targetItem.Update();
                    // Loading the item in the same query as the update brings back its server-set
                    // values, including FileRef.
                    targetSP.cnt.Load(targetItem);
                });

                var fileRef = targetItem["FileRef"] as string;
                var targetItemUrl = string.IsNullOrEmpty(fileRef)
                                        ? ""
                                        : new Uri(new Uri(targetSP.cnt.Url), fileRef).ToString();

                // The output is built inside the using block, while the target context URL it
                // depends on is still available.
                return new CopyListItemOutput
                       {
                           OutputUrl = targetItemUrl
                       };
            }
            
        }
    }
}
