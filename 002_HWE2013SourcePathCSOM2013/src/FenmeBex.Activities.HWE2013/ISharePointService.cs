/*
 * Declares a WCF web contract in which every operation is POST with wrapped bodies: Ping, which
 * returns a bool, and three conversion-job operations that pass a Guid job id out and back in.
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
    public interface ISharePointService
    {

        [OperationContract]
        [WebInvoke(
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped,
        UriTemplate = "/Ping"
        )]
        bool Ping();


        /// <summary>
        /// The returned Guid has the same type as the jobId that the Status and Errors operations
        /// take; settings is read from the request body.
        /// </summary>
        [OperationContract]
        [WebInvoke(
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped,
        UriTemplate = "/ConversionJob"
        )]
        Guid StartConversionJob(StartConversionSettings settings);

        /// <summary>
        /// Both siteUrl and jobId are read by name from the wrapped request body, and the status
        /// comes back as a plain string.
        /// </summary>
        [OperationContract]
        [WebInvoke(
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped,
        UriTemplate = "/ConversionJob/Status"
        )]
        string ConversionJobStatus(string siteUrl, Guid jobId);

        /// <summary>
        /// The errors are returned as a sequence of strings, which is written as a JSON array
        /// inside the wrapper.
        /// </summary>
        [OperationContract]
        [WebInvoke(
        Method = "POST",
        ResponseFormat = WebMessageFormat.Json,
        BodyStyle = WebMessageBodyStyle.Wrapped,
        UriTemplate = "/ConversionJob/Errors"
        )]
        System.Collections.Generic.IEnumerable<string> ConversionJobErrors(string siteUrl, Guid jobId);


    }
}
