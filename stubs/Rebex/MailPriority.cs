// Stand-in for Rebex.Mail.MailPriority (Rebex is paid and not to be used): a message's importance.
namespace Rebex.Mail
{
    public enum MailPriority
    {
        Low,
        Normal,
        High
    }
}
