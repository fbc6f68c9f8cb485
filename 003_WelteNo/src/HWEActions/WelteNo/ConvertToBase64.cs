/*
 * Turns InputText into bytes with an encoding chosen by SelectedEncodingType and returns those
 * bytes as a Base64 string in OutputText. ValidateArguments rejects null or empty text but accepts
 * whitespace-only text.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using System;
using System.Text;
using System.Threading.Tasks;

namespace WelteNo
{
	public class ConvertToBase64Input : WFActionInput
	{
		public string InputText { get; set; }

		public int SelectedEncodingType { get; set; }
	}

	public class ConvertToBase64Output : WFActionOutput
	{
		public string OutputText { get; set; }
	}

	[WFAction(ID = "{BBFA6DBD-77FF-4F02-9A2D-0FEED397D621}")]
	public class ConvertToBase64 : DirectActionWF<ConvertToBase64Input, ConvertToBase64Output>
	{
		public string InputText { get; protected set; }

		public int SelectedEncodingType { get; protected set; }

		public ConvertToBase64(ConvertToBase64Input input)
			: base(input)
		{
			InputText = input.InputText;
			SelectedEncodingType = input.SelectedEncodingType;
		}

		protected void ValidateArguments()
		{
			if (string.IsNullOrEmpty(InputText))
			{
				throw new ParameterEmptyException("InputText");
			}
		}

		protected override async Task<ConvertToBase64Output> ActionBody()
		{
			ValidateArguments();

			string output = string.Empty;
			// Codes 0 to 4 pick the platform default encoding, ASCII, UTF-16 little-endian, UTF-8
			// or UTF-32; any other value leaves output empty. For "Hi", UTF-8 gives bytes 48 69
			// and "SGk=", while UTF-16 gives 48 00 69 00 and "SABpAA==".
			switch (SelectedEncodingType)
			{
				case 0:
					output = Convert.ToBase64String(System.Text.Encoding.Default.GetBytes(InputText));
					break;
				case 1:
					// Characters outside ASCII become '?' before encoding, so "é" comes out as
					// "Pw==".
					output = Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(InputText));
					break;
				case 2:
					output = Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(InputText));
					break;
				case 3:
					output = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(InputText));
					break;
				case 4:
					output = Convert.ToBase64String(System.Text.Encoding.UTF32.GetBytes(InputText));
					break;
			}

			WriteToLog("The input text has been converted to BASE64 string.");

			return new ConvertToBase64Output() { Succeded = true, OutputText = output };

		}

	}
}
