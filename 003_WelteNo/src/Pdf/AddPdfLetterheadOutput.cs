/*
 * Result type for the PDF letterhead action; it adds no members to WFActionOutput.
 */
using System.Activities;

using FenmeBex.Activities.Common;

namespace WelteNo {
  public class AddPdfLetterheadOutput : WFActionOutput {
  }
}
