using System;
using System.Linq;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using WelteNo.Common.DocumentLibrary;
using Microsoft.SharePoint.Client;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using WelteNo.Common.Lists;
namespace WelteNo
{
    /// <summary>
    /// Designer input
    /// </summary>
    public class CopyListAttachmentsToDocLibInput : WFActionInput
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
    public class CopyListAttachmentsToDocLibOutput : WFActionOutput
    {
    }
    /// <summary>
    /// Copies attachments from a SharePoint list item to another document library
    /// </summary>
    [WFAction(ID = "{0105077F-6B1D-4EFC-A1A6-81C8216BA278}")]
    public class CopyListAttachmentsToDocLib : DirectActionWF<CopyListAttachmentsToDocLibInput, CopyListAttachmentsToDocLibOutput>, ISPWF
    {
        /// <summary>
        /// FileterOrUrl
        /// </summary>
        public string ListItemUrl { get; protected set; }
        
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
        /// Only OverwriteMode.Overwrite gives true. Every other mode leaves
        /// FileCreationInformation.Overwrite false.
        /// </summary>
        private bool Overwrite
        {
            get
            {
               return OverwriteType == OverwriteMode.Overwrite;
            }
        }
        /// <summary>
        /// designer constructor
        /// </summary>
        public CopyListAttachmentsToDocLib(CopyListAttachmentsToDocLibInput input) : base(input)
        {
            this.ListItemUrl = input.ListItemUrl;
            this.Url = input.Url;
            this.OverwriteType = input.OverwriteType;
            this.TargetTokenOrLoginPass = input.TargetTokenOrLoginPass;
            this.SourceTokenOrLoginPass = input.SourceTokenOrLoginPass;
        }
        
        /// <summary>
        /// AttachmentsCopied is non-zero only between a timed-out run and its resumption.
        /// </summary>
        private bool IsActionInProgress
        {
            get
            { 
                return AttachmentsCopied > 0;
            }
        }

        /// <summary>
        /// activity validations
        /// </summary>
        public void ValidateArguments()
        {
            // Both URLs must be absolute. Each is parsed with the Uri constructor, and a parse
            // failure becomes a ParameterException naming which URL was wrong.
            if (string.IsNullOrWhiteSpace(ListItemUrl))
            {
                throw new ParameterEmptyException(nameof(this.ListItemUrl));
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
                throw new ParameterEmptyException(nameof(this.Url));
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
        /// Copy List Attachments To Doc Lib action execution
        /// </summary>
        protected override async Task<CopyListAttachmentsToDocLibOutput> ActionBody()
        {
            ValidateArguments();
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            // A run yields once more than 5 seconds have passed, so one long run is split into
            // several resumed runs.
            const int limitSeconds = 5;
            int attachmentsCopied;
            int actionBlockStart;
            
            using (var targetSP = this.EnsureSharePoint())
            using (var sourceSP = this.EnsureSecondarySharePoint())
            {
                var sourceItem = sourceSP.web.GetItemByUrl(ListItemUrl);
                // GetFolderByServerRelativeUrl needs an unescaped server-relative path. For
                // example, the absolute path "/sites/a/Shared%20Documents" becomes
                // "/sites/a/Shared Documents".
                var targetFolder = targetSP.web.GetFolderByServerRelativeUrl(Uri.UnescapeDataString(new Uri(Url).AbsolutePath));
                // The attachment list is loaded in full on every run, including resumed runs.
                sourceSP.cnt.Load(sourceItem.AttachmentFiles);
                sourceSP.cnt.ExecuteQuery();
                
                // AttachmentsCopied is stored across resumptions. It holds the index of the first
                // attachment this run still has to copy.
                actionBlockStart = AttachmentsCopied;
                for (attachmentsCopied = 0; attachmentsCopied < sourceItem.AttachmentFiles.Count; attachmentsCopied++)
                {
                    // Attachments before the stored index were copied by an earlier run and are
                    // skipped.
                    if (attachmentsCopied < AttachmentsCopied) continue;
                    
                    // The time check only applies after this run has copied at least one
                    // attachment, so every run makes progress. For example, with 10 attachments
                    // and a stored index of 4, index 4 is always copied. If 5 seconds have passed
                    // by index 5, 5 is stored and the action resumes from there.
                    if (stopwatch.Elapsed.TotalSeconds > limitSeconds && (attachmentsCopied - actionBlockStart) >= 1)
                    {
                        AttachmentsCopied = attachmentsCopied;
                        
                        return ResumeInTimeouts(attachmentsCopied);
                    }
                    
                    // Attachments are taken by position. Resuming relies on the source item
                    // returning them in the same order each time.
                    var attach = sourceItem.AttachmentFiles.ElementAt(attachmentsCopied);
                    // Each attachment is downloaded in full before its upload is queued.
                    var sourceAttachDownload = await attach.ToDownloader().EnsureLargerThanBytes().ConfigureAwait(false);
                    var file = new FileCreationInformation
                               {
                                   Overwrite = this.Overwrite,
                                   ContentStream = sourceAttachDownload.ToDownloadStream(),
                                   Url = attach.FileName
                               };
                    targetFolder.Files.Add(file);
                    
                    // Each file is uploaded in its own request. If it still fails after retrying,
                    // the run throws without updating the stored index.
                    if (!await targetSP.cnt.ExecuteForSuccessOrRetryAsync().ConfigureAwait(false)) throw new Exception();
                }
                // The index is reset after the last attachment, so a later run of the action
                // starts from the first attachment again.
                AttachmentsCopied = 0;
            }
            
            return new CopyListAttachmentsToDocLibOutput ();
        }
    }
}
