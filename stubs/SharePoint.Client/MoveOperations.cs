// Stand-in for Microsoft.SharePoint.Client (CSOM): how File.MoveTo treats a file already at the target.
using System;

namespace Microsoft.SharePoint.Client
{
    [Flags]
    public enum MoveOperations
    {
        None = 0,
        Overwrite = 1,
    }
}
