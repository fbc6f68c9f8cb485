/*
 * Declares the input and output types for removing a member from an Active Directory group.
 */
using System.Web;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;

using System.DirectoryServices;

using FenmeBex.Activities.Common;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Color = DocumentFormat.OpenXml.Spreadsheet.Color;
using WelteNo.Common.ActiveDirectory;

namespace WelteNo
{
    /// <summary>
    /// Identifies the member by UserLogonName and the group by GroupLogonName.
    /// </summary>
    public class RemoveMemberFromActiveDirectoryGroupInput : WFActionInput
    {
        public string UserLogonName { get; set; }
        public string GroupLogonName { get; set; }
    }

    public class RemoveMemberFromActiveDirectoryGroupOutput : WFActionOutput
    {
    }

}
