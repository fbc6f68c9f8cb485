using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.DocumentLibrary;
using WelteNo.Common.Lists;
using Microsoft.SharePoint.Client;
namespace WelteNo
{
    /// <summary>
    /// Designer input
    /// </summary>
    public class CopyListItemAttachmentsToListItemInput : WFActionInput
    {
        /// <summary>
        /// FileterOrUrl
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "List Item URL", Description = "List Item URL")]
        public string ListItemUrl { get; set; }
        
        /// <summary>
        /// FileterOrUrl
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "Url", Description = "Url")]
        public string Url { get; set; }

        /// <summary>
        /// If duplicate file is found in the destination, overwrite it with the source file; or keep both (default build in behaviour of SharePoint).
        /// </summary>
        [WFExpressiveProperty(FriendlyName = "OverwriteType", Description = "Overwrite if found duplicate")]
        public OverwriteMode OverwriteType { get; set; }

       
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        [WFExpressiveProperty("Target Token Or LoginPass")]
        public string TargetTokenOrLoginPass { get; set; }

        /// <summary>
        /// Token or LoginPass
        /// </summary>
        [WFExpressiveProperty("Source Token Or LoginPass")]
        public string SourceTokenOrLoginPass { get; set; }
    }
    /// <summary>
    /// Designer output
    /// </summary>
    public class CopyListItemAttachmentsToListItemOutput : WFActionOutput
    {
    }
    /// <summary>
    /// Copies attachments from one list item to another
    /// </summary>
    [WFAction(ID = "{699A711F-EBA4-497A-9BC8-539608D64928}")]
    public class CopyListItemAttachmentsToListItem : DirectActionWF<CopyListItemAttachmentsToListItemInput, CopyListItemAttachmentsToListItemOutput>, ISPWF
    {
        /// <summary>
        /// FileterOrUrl
        /// </summary>
        public string ListItemUrl {  get; protected set; }
        
        /// <summary>
        /// FileterOrUrl
        /// </summary>
        public string Url {  get; protected set; }

        /// <summary>
        /// If duplicate file is found in the destination, overwrite it with the source file; or keep both (default build in behaviour of SharePoint).
        /// </summary>
        public OverwriteMode OverwriteType {  get; protected set; }
        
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
        /// AttachmentsCopied
        /// </summary>
        [WFStoreProperty]
        public int AttachmentsCopied {  get; protected set; }
        
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        public string TargetTokenOrLoginPass {  get; set; }
    	
        /// <summary>
        /// Token or LoginPass
        /// </summary>
        public string SourceTokenOrLoginPass {  get; set; }
        
        /// <summary>
        /// Token to communicate with SharePoint for target list
        /// </summary>
        private SharePoint Target { get; set; }
        
        /// <summary>
        /// Token to communicate with SharePoint for source list
        /// </summary>
        private SharePoint Source { get; set; }

        /// <summary>
        /// Only OverwriteMode.Overwrite gives true. In every other mode, no existing target
        /// attachment is deleted before the upload.
        /// </summary>
        private bool Overwrite
        {
            get
            {
                return this.OverwriteType == OverwriteMode.Overwrite;
            }
        }
        /// <summary>
        /// designer constructor
        /// </summary>
        public CopyListItemAttachmentsToListItem(CopyListItemAttachmentsToListItemInput input) : base(input)
        {
            this.ListItemUrl = input.ListItemUrl;
			this.Url = input.Url;
			this.OverwriteType = input.OverwriteType;
			this.SourceTokenOrLoginPass = input.SourceTokenOrLoginPass;
			this.TargetTokenOrLoginPass = input.TargetTokenOrLoginPass;
        }
        
        /// <summary>
        /// activity validations
        /// </summary>
        public void ValidateArguments()
        {
            // Both URLs must be absolute. Url here names the target list item, not a library, even
            // though the error message below says otherwise.
            if (string.IsNullOrWhiteSpace(ListItemUrl))
            {
                throw new ParameterEmptyException(nameof(ListItemUrl));
            }
            
            try
            {
                new Uri(ListItemUrl);
            }
            catch (Exception)
            {
                throw new ParameterException("list item url is invalid.");
            }

            if (string.IsNullOrWhiteSpace(Url))
            {
                throw new ParameterEmptyException(nameof(Url));
            }

            try
            {
                new Uri(Url);
            }
            catch (Exception)
            {
                throw new ParameterException("document library url is invalid.");
            }
        }
        
		 /// <summary>
        /// Copy List Item Attachments To List Item action execution
        /// </summary>
        protected override async Task<CopyListItemAttachmentsToListItemOutput> ActionBody()
        {
            ValidateArguments();
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            const int LIMITSECONDS = 5;
            int attachmentsCopied;
            int actionBlockStart;

            using (var targetSP = this.EnsureSharePoint())
            using (var sourceSP = this.EnsureSecondarySharePoint())
            {
                var sourceItem = sourceSP.web.GetItemByUrl(this.ListItemUrl);
                var targetItem = targetSP.web.GetItemByUrl(this.Url);
                // LoadQuery only registers the request, so attachNames stays empty until the
                // ExecuteQuery below. Because Select is deferred, attachNames is enumerated again
                // on every Count() and ElementAt() call in the loop.
                var attachNames = sourceSP.cnt.LoadQuery(sourceItem.AttachmentFiles).Select(a => a.FileName);

                
                // AttachmentsCopied is stored across resumptions. It holds the index of the first
                // attachment this run still has to copy.
                actionBlockStart = AttachmentsCopied;
                sourceSP.cnt.ExecuteQuery();
                for (attachmentsCopied = 0; attachmentsCopied < attachNames.Count(); attachmentsCopied++)
                {
                    // Attachments before the stored index were copied by an earlier run.
                    if (attachmentsCopied < AttachmentsCopied) continue;
                    // The 5-second limit only applies after this run has copied at least one
                    // attachment, so each run makes progress. For example, resuming at index 3
                    // always copies index 3 before any yield can happen.
                    if (stopwatch.Elapsed.TotalSeconds > LIMITSECONDS && (attachmentsCopied - actionBlockStart) >= 1)
                    {
                        AttachmentsCopied = attachmentsCopied;

                        return ResumeInTimeouts(attachmentsCopied);
                    }

                    // The attachment is fetched by name and loaded in its own request. This gives
                    // it a FileName and a source for the download.
                    var attach = sourceItem.AttachmentFiles.GetByFileName(attachNames.ElementAt(attachmentsCopied));
                    sourceSP.cnt.Load(attach);
                    sourceSP.cnt.ExecuteQuery();

                    // AttachmentCreationInformation has no overwrite flag. In Overwrite mode, the
                    // same-named target attachment is therefore deleted first, and the delete is
                    // sent in the same batch as the add below.
                    if (this.Overwrite)
                    {
                        // delete existing attachment
                        targetItem.AttachmentFiles.GetByFileName(attach.FileName).RecycleOrDelete();
                    }

                    // copy the attachment
                    var attachDownloader = await attach.ToDownloader().EnsureLargerThanBytes().ConfigureAwait(false);
                    var attachmentCreationInfo = new AttachmentCreationInformation
                                                 {
                                                     ContentStream = attachDownloader.ToDownloadStream(),
                                                     FileName = attach.FileName
                                                 };
                    targetItem.AttachmentFiles.Add(attachmentCreationInfo);

                    // The delete and the add are sent together. If they still fail after retrying,
                    // the run throws without moving the stored index.
                    if (!await targetSP.cnt.ExecuteForSuccessOrRetryAsync().ConfigureAwait(false)) throw new Exception();
                }

                // The index is reset after the last attachment, so a later run of the action
                // starts from the first attachment again.
                AttachmentsCopied = 0;
            }
            
            return new CopyListItemAttachmentsToListItemOutput ();
        }
    }
}
