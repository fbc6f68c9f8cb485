using Microsoft.SharePoint.Client;

namespace WelteNo
{
    /// <summary>
    /// One user or group named in an access list; Name is null where it names none.
    /// </summary>
    public class AclToken
    {
        public AclToken(string name, Principal principal)
        {
            Name = name;
            Principal = principal;
        }

        public string Name { get; private set; }

        public Principal Principal { get; private set; }

        public static implicit operator Principal(AclToken token)
        {
            return token.Principal;
        }
    }
}
