/*
 * Reads a SharePoint file and returns its whole content as a string. ActionBody validates Url and
 * opens a context for it with TokenOrLoginPass. It requests the file's binary stream through
 * OpenBinaryStream inside one query, then decodes that stream with a StreamReader into
 * GetDocumentContentsOutput.Output.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PathIO = System.IO.Path;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;
using static FenmeBex.Activities.Common.HwActivityUtils;
using static FenmeBex.Activities.Common.SpExtensions;

namespace WelteNo
{
    public class GetDocumentContentsInput : WFActionInput
    {
     public string Url { get; set; }
     public string TokenOrLoginPass { get; set; }}

    public class GetDocumentContentsOutput : WFActionOutput
    {
     /// <summary>
     /// Holds the text of the file as decoded by StreamReader, so bytes that are not valid in the
     /// detected encoding come back as replacement characters instead of an error.
     /// </summary>
     public string Output { get; set; } }
    
    [WFAction(ID = "{1698236a-df6e-47c3-b1fd-a1356cfa173f}")]
    public class GetDocumentContents: DirectActionWF<GetDocumentContentsInput, GetDocumentContentsOutput>, ISPWF
    {
        public string Url { get; protected set; }
        public string TokenOrLoginPass { get; protected set; }

        [WFStoreProperty] public string TokenSharePoint { get; protected set; }
        [WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
        [WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

        public GetDocumentContents(GetDocumentContentsInput input) : base(input)
        {
            Url = input.Url;
            TokenOrLoginPass = input.TokenOrLoginPass;
        }

        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(Url)) throw new ParameterEmptyException("Url");
           
        }


        protected override async Task<GetDocumentContentsOutput> ActionBody()
        {
            ValidateArguments();
            var SP = await CreateContextAsyncEx(Url, TokenOrLoginPass);
         
            var output = new GetDocumentContentsOutput();   

            // Declared outside the lambda so that its Value can be read after the query returns,
            // because the ClientResult has no value before then.
            ClientResult<System.IO.Stream> stream = null;
            var currentWeb = SP.cnt.Web;
            Microsoft.SharePoint.Client.File file = currentWeb.GetFileByServerRelativeUrl(GetRelativeUrl(Url));
            SP.NewQuery().ExecuteQuery(() => {
                stream = file.OpenBinaryStream();
            });

            // StreamReader defaults to UTF-8 and switches encoding when a byte order mark is
            // present, and the whole stream is read in one call.
            output.Output = new StreamReader(stream.Value).ReadToEnd();
            return output;
        }
    }
}
