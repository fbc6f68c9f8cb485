using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using WelteNo.Common;
using WelteNo.Common.Pdf;

namespace WelteNo
{
    /// <summary>
    /// What the Word, Excel, PDF and image actions take from their base: the workflow's site, its credentials and
    /// token, stream copies, and the clean-up of a Word document's runs before its text is searched.
    /// </summary>
    public abstract partial class DirectActionWF<T, V>
    {
        static DirectActionWF()
        {
            PdfFontResolver.Register();
        }

        /// <summary>
        /// A context of the workflow's site, with the credentials SetAuthentication saved.
        /// </summary>
        protected ClientContext SharePointSession
        {
            get { return GetClientContext(null, null); }
        }

        /// <summary>
        /// The credentials the workflow's site is read with.
        /// </summary>
        protected Task<ICredentials> CreateCredentialsAsync()
        {
            using (var context = GetClientContext(null, null))
            {
                return Task.FromResult(context.Credentials);
            }
        }

        /// <summary>
        /// The workflow's site, with a login/password or token container (null: what SetAuthentication saved).
        /// </summary>
        protected SharePoint GetSharePointContext(string tokenOrLoginPass)
        {
            return new SharePoint(this, tokenOrLoginPass, null);
        }

        /// <summary>
        /// The SharePoint token the farm's services are called with: the saved SharePoint token, else the auto
        /// logon token.
        /// </summary>
        protected string GetToken(Uri url, string tokenSharePoint, string tokenSPAutoLogon)
        {
            var token = !string.IsNullOrWhiteSpace(tokenSharePoint) ? tokenSharePoint : tokenSPAutoLogon;
            if (string.IsNullOrWhiteSpace(token))
                throw new HweException("The SharePoint token is not set. Use the SetAuthentication action.");
            return token;
        }

        /// <summary>
        /// A copy of the whole stream in memory, positioned at its start.
        /// </summary>
        protected Task<MemoryStream> CloneStreamAsync(Stream stream)
        {
            return stream.ToMemoryStreamAsync();
        }

        /// <summary>
        /// Takes the runs out of smart tags and custom XML around them, and drops the proofing marks between runs,
        /// so that runs side by side can be joined.
        /// </summary>
        protected List<Run> cleanSmartTags(List<Run> runs)
        {
            foreach (var run in runs)
            {
                var wrapper = run.Parent;
                if (wrapper is CustomXmlRun || (wrapper as OpenXmlUnknownElement)?.LocalName == "smartTag")
                {
                    foreach (var child in wrapper.Elements<Run>().ToList())
                    {
                        child.Remove();
                        wrapper.InsertBeforeSelf(child);
                    }
                    if (!wrapper.Elements<Run>().Any())
                        wrapper.Remove();
                }
            }
            foreach (var mark in runs.Select(r => r.Parent).Where(p => p != null).Distinct().SelectMany(p => p.Elements<ProofError>()).ToList())
                mark.Remove();
            return runs;
        }

        /// <summary>
        /// Joins runs of text that stand side by side with the same formatting, so that a text split over runs can
        /// be found, and gives the document's body as XML.
        /// </summary>
        protected XElement CleanWordMl(List<Run> runs)
        {
            if (runs.Count == 0)
                throw new HweException("The document has no text.");
            foreach (var run in runs.Where(IsTextRun).ToList())
            {
                var previous = run.PreviousSibling() as Run;
                if (previous == null || !IsTextRun(previous) || (previous.RunProperties?.OuterXml ?? "") != (run.RunProperties?.OuterXml ?? ""))
                    continue;
                var text = previous.GetFirstChild<Text>();
                text.Text += run.GetFirstChild<Text>().Text;
                text.Space = SpaceProcessingModeValues.Preserve;
                run.Remove();
            }
            return XElement.Parse(runs[0].Ancestors<Body>().First().OuterXml);
        }

        private static bool IsTextRun(Run run)
        {
            return run.Parent != null && run.ChildElements.All(e => e is RunProperties || e is Text) && run.Elements<Text>().Count() == 1;
        }
    }
}
