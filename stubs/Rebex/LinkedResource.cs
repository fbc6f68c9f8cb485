// Stand-in for Rebex.Mail.LinkedResource (Rebex is paid and not to be used): a part that the HTML body links to by
// its Content-ID (an inline image).
using MimeKit;

namespace Rebex.Mail
{
    public class LinkedResource : AttachmentBase
    {
        internal LinkedResource(MimeEntity part) : base(part)
        {
        }
    }
}
