/*
 * Result type of the image watermark action, which sets only the inherited Succeded flag.
 */
using System.Activities;

using FenmeBex.Activities.Common;

namespace WelteNo
{
    public class AddImageWatermarkOutput : WFActionOutput
    {

    }
}
