/*
 * Workflow action that makes the current SharePoint user follow another user or a group. After
 * checking the subject, it sets a request context and opens a SharePoint connection for SiteUrl
 * with the stored tokens and the per-call credentials. FollowType 0 resolves the subject to a user
 * account name, and any other value resolves it to a group id. When the personal feed list exists,
 * an outcome line is written there. The follow request is then queued and sent with ExecuteQuery.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Social;
using System;
using System.Threading.Tasks;

namespace WelteNo
{
  public class FollowInput : WFActionInput
  {
    public string FollowSubject { get; set; }
    /// <summary>
    /// 0 selects a user; every other value, including negative ones, is treated as a group.
    /// </summary>
    public int FollowType { get; set; }
    public string TokenOrLoginPass { get; set; }

    public string SiteUrl { get; set; }
  }

  public class FollowOutput : WFActionOutput
  {
  }

  [WFAction(ID = "{E4FE26D5-61FB-41EC-AE12-D66B99BF6FCB}")]
  public class Follow : DirectActionWF<FollowInput, FollowOutput>, ISPWF
  {
    public string FollowSubject { get; protected set; }
    public int FollowType { get; protected set; }
    public string TokenOrLoginPass { get; protected set; }
    public string SiteUrl { get; protected set; }

    /// <summary>
    /// Passed, with LoginPassSharePoint and TokenOrLoginPass, to both the request context and the
    /// SharePoint connection below.
    /// </summary>
    [WFStoreProperty] public string TokenSharePoint { get; protected set; }
    [WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
    [WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

    public Follow(FollowInput input) : base(input)
    {
      FollowSubject = input.FollowSubject;
      FollowType = input.FollowType;
      TokenOrLoginPass = input.TokenOrLoginPass;
      SiteUrl = input.SiteUrl;
    }

    protected void ValidateArguments()
    {
      // SiteUrl and FollowType are not checked, so only a blank subject stops the action here.
      if (string.IsNullOrWhiteSpace(FollowSubject))
        throw new ParameterEmptyException("FollowSubject");

    }

    protected override async Task<FollowOutput> ActionBody()
    {
      ValidateArguments();

      // Runs before the connection below is created, with the same SiteUrl and credentials.
      SharePoint.SetRelativeWebRequestContext(SiteUrl, TokenSharePoint, LoginPassSharePoint, 
        false, true, TokenOrLoginPass);

      string outcome;
      using (var SP = new SharePoint(SiteUrl, ConsoleSharePoint.AvailableContext, TokenSharePoint, LoginPassSharePoint, UseClaims,
                                    TokenOrLoginPass))
      {
        using (UserGroupManager userGroupManager = new UserGroupManager(SP.Web))
        {
          SocialActorInfo info = new SocialActorInfo();
          // For example, FollowType 0 resolves the subject through GetUserAccountName and sets
          // AccountName. FollowType 1 or 2 goes through GetGroupIDByName and sets ActorId instead.
          if (FollowType == 0)
          {
            info.AccountName = userGroupManager.GetUserAccountName(FollowSubject);
            info.ActorType = SocialActorType.User;
            outcome = "User " + FollowSubject + " is being followed";
          }
          else
          {
            info.ActorId = userGroupManager.GetGroupIDByName(FollowSubject);
            info.ActorType = SocialActorType.Group;
            outcome = "Group " + FollowSubject + " is being followed";
          }

          Logger.WorkflowHistoryListAvailable = false;
          Logger.ConsoleDefaultColor = ConsoleColor.Yellow;

          var personalFeed = new WelteNo.Common.PersonalFeed(SP.Web);
          // The outcome is recorded only when the list exists, and it is written before the follow
          // is sent, so it is logged even if ExecuteQuery later fails.
          if(personalFeed.CheckIfListExists())personalFeed.LogToWorkflowHistoryList(outcome);

          // Follow only queues the request on the client context. ExecuteQuery sends it, and
          // server errors surface there.
          new SocialFollowingManager(SP.ClientContext).Follow(info);
          SP.ClientContext.ExecuteQuery();
        }
      }

      return new FollowOutput() {Succeded = true};
    }
  }
}
