/*
 * Carries the arguments and result of a watermark workflow action: the input names the target item
 * and the image by URL, and the output returns an item URL.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.Extensions;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using OpenXmlPowerTools;
using System.Drawing.Imaging;
using System.IO.Packaging;

namespace WelteNo
{
    public class AddWatermarkWordDocumentInput : WFActionInput
    {
        public string ItemUrl { get; set; }
        public string ImageUrl { get; set; }
    }

    public class AddWatermarkWordDocumentOutput : WFActionOutput
    {
        public string ItemUrl { get; set; }
    }
}
