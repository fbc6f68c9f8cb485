// Stand-in for Rebex.Net.Pop3Authentication (Rebex is paid and not to be used): how a POP3 client logs in.
namespace Rebex.Net
{
    public enum Pop3Authentication
    {
        Auto,
        Clear,
        OAuth20
    }
}
