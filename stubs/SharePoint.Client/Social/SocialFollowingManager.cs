// Stand-in for Microsoft.SharePoint.Client.Social (CSOM): the social features of the in-memory SharePoint; following actors as the
// context's user; changes apply at ExecuteQuery.
namespace Microsoft.SharePoint.Client.Social
{
    public class SocialFollowingManager : ClientObject
    {
        public SocialFollowingManager(ClientRuntimeContext context) : base(context)
        {
        }

        public void Follow(SocialActorInfo actor)
        {
            Context.AddQuery(() => SocialStore.FollowedBy(Context.UserLogin).Add(actor.Key));
        }

        public void StopFollowing(SocialActorInfo actor)
        {
            Context.AddQuery(() => SocialStore.FollowedBy(Context.UserLogin).Remove(actor.Key));
        }

        public ClientResult<bool> IsFollowed(SocialActorInfo actor)
        {
            var result = new ClientResult<bool>();
            Context.AddQuery(() => result.Value = SocialStore.FollowedBy(Context.UserLogin).Contains(actor.Key));
            return result;
        }
    }
}
