/*
 * Trims whitespace from InputText according to TrimType and returns the result. A TrimType of 1
 * trims the start, 2 trims the end, and any other value, including 0, trims both ends.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;

namespace WelteNo
{
	public class TrimTextInput : WFActionInput
	{
		public string InputText { get; set; }

		public int TrimType { get; set; }
	}

	public class TrimTextOutput : WFActionOutput
	{
		public string OutputText { get; set; }
	}

	[WFAction(ID = "{ADD183EA-1730-4556-B105-9772DDD7ACFC}")]
	public class TrimText : DirectActionWF<TrimTextInput, TrimTextOutput>
	{
		public string InputText { get; protected set; }

		public int TrimType { get; protected set; }

		public TrimText(TrimTextInput input)
			: base(input)
		{
			InputText = input.InputText;
			TrimType = input.TrimType;
		}

		public void ValidateArguments()
		{
			// Only null or empty text is rejected; whitespace-only text passes and trims to an
			// empty string.
			if (string.IsNullOrEmpty(InputText))
			{
				throw new ParameterEmptyException("InputText");
			}
		}

		protected override async Task<TrimTextOutput> ActionBody()
		{
			ValidateArguments();

			string outputText = null;

			switch (TrimType)
			{
				case 1:
					// For "  x ", type 1 returns "x ", type 2 returns "  x" and the default
					// returns "x".
					outputText = InputText.TrimStart();
					break;

				case 2:
					outputText = InputText.TrimEnd();
					break;

				default:
					outputText = InputText.Trim();
					break;
			}

			WriteToLog("Whitespace characters were removed from the beginning/end of the string.");

			return new TrimTextOutput
			{
				Succeded = true,
				OutputText = outputText
			};
		}
	}
}
