// Stand-in for Rebex.Mime.MimeOptions (Rebex is paid and not to be used): how a message is parsed.
using System;

namespace Rebex.Mime
{
    [Flags]
    public enum MimeOptions
    {
        None = 0,
        UnknownHeadersInMessage = 1,
        UnknownHeadersInPart = 2,
        LoadMessageUnparsedHeaders = 4
    }
}
