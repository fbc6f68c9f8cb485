/*
 * Declares a WCF web contract with one operation, RunDirect at /RunDirect, that takes the raw
 * request body as a stream and returns a stream; with no Method set, WebInvoke uses POST.
 */
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Administration;
using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace FenmeBex.Activities.HWE2013
{
    [ServiceContract]
    public interface IService
    {

        [OperationContract]
        [WebInvoke(
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped,
        UriTemplate = "/RunDirect"
        )]
        Stream RunDirect(Stream input);
    }
}
