/*
 * Turns a print token into an IPrint. A null token yields a new HPContainer and any other token is
 * parsed. The container's Type picks GoogleCloudPrint or PrintNodePrint, built from its Data, and
 * any other type throws HweException.
 */
using System;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.DTO;
using WelteNo.Common.CloudPrinting;

namespace WelteNo.Common.CloudPrinting
{
    public class PrintFactory
    {
        public static IPrint Create(string printToken)
        {
            var container = printToken == null ? new HPContainer() : HPContainer.Parse(printToken);
            if (container.Type == ContainerType.GoogleCloudPrint)
                return new GoogleCloudPrint(container.Data);
            if (container.Type == ContainerType.PrintNode)
                return new PrintNodePrint(container.Data);
            throw new HweException("Wrong authentication token.");
        }

    }
}
