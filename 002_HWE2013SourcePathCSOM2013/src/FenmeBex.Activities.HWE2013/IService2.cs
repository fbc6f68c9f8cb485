/*
 * Declares a WCF web contract of three token operations, each returning a TokenResult. With a
 * wrapped body style, the JSON reply holds the result in a member named after the operation plus
 * Result.
 */
using FenmeBex.Activities.DTO;
using Microsoft.SharePoint.Administration;
using Newtonsoft.Json;
using System;
using System.IO.Compression;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;

namespace FenmeBex.Activities.HWE2013
{
    [ServiceContract]
    public interface IService2
    {

        [OperationContract]
        [WebInvoke(
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped,
        UriTemplate = "/SPAccessToken"
        )]
        TokenResult SPAccessToken();


        /// <summary>
        /// With the wrapped body style, login and password are read as named members of the request
        /// body rather than from the URI.
        /// </summary>
        [OperationContract]
        [WebInvoke(
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped,
        Method = "POST",
        UriTemplate = "/LoginPassToken"
        )]
        TokenResult LoginPassToken(string login, string password);


        [OperationContract]
        [WebInvoke(
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped,
        Method = "POST",
        UriTemplate = "/PrintNodeToken"
        )]
        TokenResult PrintNodeToken(string apiKey);
    }
}
