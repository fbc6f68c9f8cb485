/*
 * Parses a MIME message string into a Rebex MailMessage and returns one chosen part of it as plain
 * text. The caller picks the part with an integer, and ActionBody casts that integer to the nested
 * enum, so the member's position in the enum decides what comes back. Blank MIME text throws
 * before any parsing happens, and a parse failure is rethrown as HweException. A missing part, or
 * a number that matches no member, leaves an empty string, and the action still reports success.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.DTO;
using System.IO;
using Rebex.Mail;
using System.Web;
using Rebex.Mime.Headers;

namespace WelteNo
{
    [WFAction(ID = "{33654AA3-BFDF-4BEB-A046-0F9C083CF649}")]
    public class GetEmailProperty : DirectActionWF<GetEmailPropertyInput, GetEmailPropertyOutput>
    {
        public string MimeBody { get; protected set; }
        /// <summary>
        /// Index into MailHeaderEnum by declaration order, for example 0 is HtmlBody, 2 is Subject
        /// and 10 is MailHeaders.
        /// </summary>
        public int Header { get; protected set; }

        public GetEmailProperty(GetEmailPropertyInput input) : base(input)
        {
            MimeBody = input.MimeBody;
            Header = input.Header;
        }

        /// <summary>
        /// Runs first in ActionBody, so null, empty or whitespace-only MIME text never reaches the
        /// parser.
        /// </summary>
        protected void ValidateArguments()
        {
            if (string.IsNullOrWhiteSpace(MimeBody))
                throw new ParameterEmptyException(nameof(MimeBody));
        }

        protected override async Task<GetEmailPropertyOutput> ActionBody()
        {
            ValidateArguments();
            MailMessage message;
            try
            {
                message = new MailMessage();

                // Encoding.Default turns the string into bytes with the process's default
                // encoding, so the bytes the parser sees depend on the host's settings.
                message.Load(new MemoryStream(Encoding.Default.GetBytes(MimeBody)));
            }
            catch (Exception exc)
            {
                // The original parser exception is kept as the inner exception, which preserves
                // its detail for the caller.
                throw new HweException("Could not parse MIME body.", exc);
            }

            // This stays empty when the chosen part is absent or when Header matches no case
            // below.
            string property = string.Empty;

            // Casting an out-of-range int to an enum is legal in C#, so a value such as 11 or -1
            // matches no case and the result stays empty.
            switch ((MailHeaderEnum)Header)
            {
                // Falls back to the plain-text body when there is no HTML body, so a request for
                // HTML can return plain text.
                case MailHeaderEnum.HtmlBody:
                    if (message.HasBodyHtml)
                    {
                        property = message.BodyHtml;
                    }
                    else if (message.HasBodyText)
                    {
                        property = message.BodyText;
                    }
                    break;

                // No fallback here, so a message with only an HTML body gives an empty string.
                case MailHeaderEnum.TextBody:
                    if (message.HasBodyText)
                    {
                        property = message.BodyText;
                    }
                    break;

                case MailHeaderEnum.Subject:
                    property = message.Subject;
                    break;

                // Only the first From address is used, and an empty From list leaves the empty
                // string.
                case MailHeaderEnum.SenderName:
                    if (message.From.Count > 0)
                    {
                        property = message.From[0].DisplayName;
                    }
                    break;

                case MailHeaderEnum.SenderEmail:
                    if (message.From.Count > 0)
                    {
                        property = (message.From[0]).Address;
                    }
                    break;
                // Each address in its library ToString form is followed by ';' and the last ';' is
                // trimmed, so two recipients give "a;b" and none gives an empty string. The CC and
                // ReplyTo branches below build their strings the same way.
                case MailHeaderEnum.Recipients:
                    StringBuilder recipients = new StringBuilder();
                    if (message.To != null)
                    {
                        foreach (MailAddress to in message.To)
                        {
                            recipients.Append(to.ToString());
                            recipients.Append(";");
                        }
                    }
                    property = recipients.ToString().TrimEnd(';');
                    break;

                case MailHeaderEnum.CcRecipients:
                    StringBuilder cc = new StringBuilder();
                    if (message.CC != null)
                    {
                        foreach (MailAddress item in message.CC)
                        {
                            cc.Append(item.ToString());
                            cc.Append(";");
                        }
                    }
                    property = cc.ToString().TrimEnd(';');
                    break;

                case MailHeaderEnum.ReplyTo:
                    StringBuilder replyTo = new StringBuilder();
                    if (message.ReplyTo != null)
                    {
                        foreach (MailAddress item in message.ReplyTo)
                        {
                            replyTo.Append(item.ToString());
                            replyTo.Append(";");
                        }
                    }
                    property = replyTo.ToString().TrimEnd(';');
                    break;

                // The text format is whatever the Date value's own ToString produces.
                case MailHeaderEnum.DateSent:
                    property = message.Date.ToString();
                    break;

                // Maps the priority to one of three fixed words, and any value other than Low or
                // High reads as Normal.
                case MailHeaderEnum.Importance:
                    switch (message.Priority)
                    {
                        case MailPriority.Low:
                            property = "Low";
                            break;
                        case MailPriority.High:
                            property = "High";
                            break;
                        default:
                            property = "Normal";
                            break;
                    }
                    break;

                // AppendLine puts each header on its own line, so the result ends with a line
                // break after the last header.
                case MailHeaderEnum.MailHeaders:
                    StringBuilder emailHeaders = new StringBuilder();
                    if (message.Headers != null)
                    {
                        foreach (Rebex.Mime.MimeHeader item in message.Headers)
                        {
                            emailHeaders.AppendLine(item.ToString());
                        }
                    }
                    property = emailHeaders.ToString().TrimEnd(';');
                    break;
            }

            // For an out-of-range Header, the enum in this message prints as the bare number.
            WriteToLog($"Property '{(MailHeaderEnum)Header}' has been obtained from the specified email body.");
            return await Task.FromResult(new GetEmailPropertyOutput() { Succeded = true, OutputVariable = property });
        }
        /// <summary>
        /// The member order fixes which integer selects which part, so inserting or reordering
        /// members changes what existing Header values return.
        /// </summary>
        protected enum MailHeaderEnum
        {
            HtmlBody, TextBody, Subject, SenderName, SenderEmail, Recipients, CcRecipients, ReplyTo, DateSent, Importance, MailHeaders
        }
    }
}
