// Stand-in for Rebex.Net.SslMode (Rebex is paid and not to be used): TLS from the start (Implicit) or after STARTTLS
// (Explicit).
namespace Rebex.Net
{
    public enum SslMode
    {
        None,
        Implicit,
        Explicit
    }
}
