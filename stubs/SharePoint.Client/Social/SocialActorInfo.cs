// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; an actor named by
// account, id, content URL or item id.
namespace Microsoft.SharePoint.Client.Social
{
    public class SocialActorInfo
    {
        public SocialActorType ActorType { get; set; }
        public string AccountName { get; set; }
        public string ActorId { get; set; }
        public string ContentUri { get; set; }
        public int Id { get; set; }

        internal string Key
        {
            get { return ActorType + ":" + (AccountName ?? ActorId ?? ContentUri ?? Id.ToString()).ToLowerInvariant(); }
        }
    }
}
