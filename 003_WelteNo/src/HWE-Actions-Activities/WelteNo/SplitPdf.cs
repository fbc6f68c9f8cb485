/*
 * Defines only data: the settable input fields for a PDF split action and an output type that
 * carries no values.
 */
using FenmeBex.Activities.Common;

namespace WelteNo
{
	public class SplitPdfInput : WFActionInput
	{
		public string InputFile { get; set; }
		public int SplitType { get; set; }
		public int SplitParameter { get; set; }
		public string OutputFolderUrl { get; set; }
		public int OverwriteMode { get; set; }
		public string TokenOrLoginPass { get; set; }
	}
	public class SplitPdfOutput : WFActionOutput
	{
	}
}
