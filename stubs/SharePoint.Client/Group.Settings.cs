// Stand-in for Microsoft.SharePoint.Client (CSOM): the owner and settings of a SharePoint group of an in-memory web;
// what is set is written by Update at ExecuteQuery.
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public partial class Group
    {
        public Principal Owner
        {
            get { return new Principal(Context, () => Node.Owner); }
            set { Change<PrincipalNode>(n => n.Owner = value.Node); }
        }

        public string Description
        {
            get { return Node.Description; }
            set { Change<PrincipalNode>(n => n.Description = value); }
        }

        public bool OnlyAllowMembersViewMembership
        {
            get { return Setting<bool>("OnlyAllowMembersViewMembership"); }
            set { Set("OnlyAllowMembersViewMembership", value); }
        }

        public bool AllowMembersEditMembership
        {
            get { return Setting<bool>("AllowMembersEditMembership"); }
            set { Set("AllowMembersEditMembership", value); }
        }

        public bool AllowRequestToJoinLeave
        {
            get { return Setting<bool>("AllowRequestToJoinLeave"); }
            set { Set("AllowRequestToJoinLeave", value); }
        }

        public bool AutoAcceptRequestToJoinLeave
        {
            get { return Setting<bool>("AutoAcceptRequestToJoinLeave"); }
            set { Set("AutoAcceptRequestToJoinLeave", value); }
        }

        public string RequestToJoinLeaveEmailSetting
        {
            get { return Setting<string>("RequestToJoinLeaveEmailSetting"); }
            set { Set("RequestToJoinLeaveEmailSetting", value); }
        }

        private T Setting<T>(string name)
        {
            object value;
            return Node.Settings.TryGetValue(name, out value) ? (T)value : default(T);
        }

        private void Set(string name, object value)
        {
            Change<PrincipalNode>(n => n.Settings[name] = value);
        }

        public void Update()
        {
            QueueChanges();
        }
    }
}
