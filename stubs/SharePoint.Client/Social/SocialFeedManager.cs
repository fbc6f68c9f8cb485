// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; posts to the
// context's user's feed, and the feed read back; changes apply at ExecuteQuery.
using System.Linq;

namespace Microsoft.SharePoint.Client.Social
{
    public class SocialFeedManager : ClientObject
    {
        public SocialFeedManager(ClientRuntimeContext context) : base(context)
        {
        }

        /// <summary>
        /// A new thread on the user's own feed (the target its callers give, null), its {n} placeholders filled with
        /// the items' text.
        /// </summary>
        public void CreatePost(string targetId, SocialPostCreationData creationData)
        {
            var post = new SocialPost
            {
                Text = string.Format(creationData.ContentText, creationData.ContentItems.Select(i => (object)i.Text).ToArray()),
                Attachment = creationData.Attachment,
            };
            Context.AddQuery(() => SocialStore.FeedOf(Context.UserLogin).Insert(0, new SocialThread { RootPost = post }));
        }

        /// <summary>
        /// The threads an actor (a user's account name) posted, newest first.
        /// </summary>
        public ClientResult<SocialFeed> GetFeedFor(string actorId)
        {
            var result = new ClientResult<SocialFeed>();
            Context.AddQuery(() => result.Value = new SocialFeed { Threads = SocialStore.FeedOf(actorId).ToArray() });
            return result;
        }
    }
}
