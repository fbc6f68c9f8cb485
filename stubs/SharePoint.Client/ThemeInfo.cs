// Stand-in for Microsoft.SharePoint.Client (CSOM): the composed look applied to an in-memory web (Web.ApplyTheme), its
// URLs as given; none before a look is applied.
using System;
using Microsoft.SharePoint.Client.Farm;

namespace Microsoft.SharePoint.Client
{
    public class ThemeInfo : ClientObject
    {
        internal ThemeInfo(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        public string ColorPaletteUrl { get { return NodeAs<WebNode>().Theme[0]; } }
        public string FontSchemeUrl { get { return NodeAs<WebNode>().Theme[1]; } }
        public string ThemeBackgroundImageUri { get { return NodeAs<WebNode>().Theme[2]; } }
    }
}
