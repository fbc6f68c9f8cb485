/*
 * Workflow action that publishes a post to the SharePoint social feed. The post carries the
 * message text, the title appended as a hashtag, and an image attachment when an image URL is
 * given and downloads to non-empty bytes. It validates the text, title and API key, then sets a
 * request context from RouteName and the stored credentials. The connection opens at the site URL
 * that ConsoleSharePoint reports. The outcome is written to the personal feed list first, when
 * that list exists, and then the post is queued and sent with ExecuteQuery.
 */
using FenmeBex.Activities.Common;
using FenmeBex.Activities.Images;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Social;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelteNo
{
  public class PostToSocialMediaInput : WFActionInput
  {
    public string MessageText { get; set; }
    public string MessageTitle { get; set; }
    public string ImageUrl { get; set; }
    public string ApiKey { get; set; }
    public string RouteName { get; set; }
    public string TokenOrLoginPass { get; set; }
  }

  public class PostToSocialMediaOutput : WFActionOutput
  {
  }

  [WFAction(ID = "{06CDEE85-0513-4D03-8356-F0222AECEB72}")]
  public class PostToSocialMedia : DirectActionWF<PostToSocialMediaInput, PostToSocialMediaOutput>, ISPWF
  {
    public string MessageText { get; protected set; }
    public string MessageTitle { get; protected set; }
    public string ImageUrl { get; protected set; }
    public string ApiKey { get; protected set; }
    public string RouteName { get; protected set; }
    public string TokenOrLoginPass { get; protected set; }

    [WFStoreProperty] public string TokenSharePoint { get; protected set; }
    [WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
    [WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

    public PostToSocialMedia(PostToSocialMediaInput input) : base(input)
    {
      MessageText = input.MessageText;
      MessageTitle = input.MessageTitle;
      ImageUrl = input.ImageUrl;
      ApiKey = input.ApiKey;
      RouteName = input.RouteName;
      TokenOrLoginPass = input.TokenOrLoginPass;
    }

    protected void ValidateArguments()
    {
      if (string.IsNullOrWhiteSpace(MessageText))
        throw new ParameterEmptyException("MessageText");

      if (string.IsNullOrWhiteSpace(MessageTitle))
        throw new ParameterEmptyException("MessageTitle");

      if (string.IsNullOrWhiteSpace(ApiKey))
        throw new ParameterEmptyException("ApiKey");
    }

    protected async override Task<PostToSocialMediaOutput> ActionBody()
    {
      ValidateArguments();
      // RouteName, not a site URL, is the first argument here; the connection below takes its URL
      // from ConsoleSharePoint.EnterSiteUrl().
      SharePoint.SetRelativeWebRequestContext(RouteName, TokenSharePoint, LoginPassSharePoint, 
        false, true, TokenOrLoginPass);

      using (var sp = new SharePoint(ConsoleSharePoint.EnterSiteUrl(), ConsoleSharePoint.AvailableContext, 
        TokenSharePoint, LoginPassSharePoint, UseClaims, TokenOrLoginPass))
      {
        Logger.WorkflowHistoryListAvailable = false;
        Logger.ConsoleDefaultColor = ConsoleColor.Yellow;

        var personalFeed = new WelteNo.Common.PersonalFeed(sp.Web);
        // The outcome is built and recorded before the post is sent, so it is logged even if the
        // post later fails.
        string outcome = "Social Media Message Sent with Message Text as " + MessageText;
        if(personalFeed.CheckIfListExists())personalFeed.LogToWorkflowHistoryList(outcome);

        var social = new SocialFeedManager(sp.ClientContext);
        SocialPostCreationData postCreationData = new SocialPostCreationData();
        var contentItems = new List<SocialDataItem>();
        postCreationData.ContentText = MessageText;
        // Validation has already rejected a blank title, so at this point the tag is always added.
        if (MessageTitle != null)
        {
          // The {0} placeholder marks where the first ContentItems entry is inserted. For example,
          // text 'Launch today' with title 'News' becomes 'Launch today {0}' plus a tag item
          // '#News'.
          postCreationData.ContentText += " {0}";
          contentItems.Add(new SocialDataItem{Text = "#" + MessageTitle, ItemType = SocialDataItemType.Tag,});
        }
        postCreationData.ContentItems = contentItems.ToArray();
        if (!string.IsNullOrWhiteSpace(ImageUrl))
        {
          // Waits for the download to finish before building the attachment. A null or empty
          // result leaves the post without an attachment instead of failing.
          var image = ConsoleSharePoint.DownloadBytesAsync(ImageUrl).GetAwaiter().GetResult();
          if (image != null && image.Length > 0)
          {
            var filename = System.IO.Path.GetFileName(ImageUrl);
            // Only the name is reformatted; Uri still holds the original URL and Length the
            // downloaded byte count.
            var attachmentName = ReformatFilename(filename, image);

            postCreationData.Attachment = new SocialAttachment
            {
              AttachmentKind = SocialAttachmentKind.Image,
              Name = attachmentName,
              Uri = ImageUrl,
              Length = image.Length,
            };
          }
        }
        // A null target posts to the current user's own feed. Nothing is sent until ExecuteQuery
        // runs.
        social.CreatePost(null, postCreationData);
        sp.ClientContext.ExecuteQuery();
      }


      return new PostToSocialMediaOutput() {Succeded = true};
    }

    /// <summary>
    /// Strips any query string, then appends an extension detected from the bytes when the name's
    /// format is unsupported. For example, 'photo.png?w=200' becomes 'photo.png', and 'image?id=7'
    /// becomes 'image' plus the extension that ImagesManager reports for the detected format.
    /// </summary>
    private string ReformatFilename(string filename, byte[] rawImage)
    {
      var idx = filename.IndexOf('?');
      // The check is idx > 0, not idx >= 0, so a name that starts with '?' is kept whole.
      if (idx > 0) filename = filename.Substring(0, idx);

      if (!ImagesManager.IsFileFormatSupported(filename))
      {
        using (var ms = new System.IO.MemoryStream(rawImage))
        {
          var format = ImagesManager.GetImageFormat(ms);
          var extension = ImagesManager.GetExtension(format);
          filename += extension;
        }
      }
  
      return filename;
    }
  }
}
