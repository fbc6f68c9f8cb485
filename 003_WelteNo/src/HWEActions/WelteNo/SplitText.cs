/*
 * Splits InputText into pieces and returns them in a dictionary keyed "0", "1" and so on, in split
 * order. DelimiterType 0 treats each CRLF-separated line of RawDelimiters as a whole delimiter
 * string. Any other value treats each distinct character of RawDelimiters as a delimiter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using FenmeBex.Activities.Common;

namespace WelteNo
{
	public class SplitTextInput : WFActionInput
	{
		public string InputText { get; set; }

		public string RawDelimiters { get; set; }

		public int DelimiterType { get; set; }
	}

	public class SplitTextOutput : WFActionOutput
	{
		public Dictionary<string, string> Output { get; set; }
	}

	[WFAction(ID = "{B1A26D9D-989E-476C-8365-20F66B26D436}")]
	public class SplitText : DirectActionWF<SplitTextInput, SplitTextOutput>
	{
		public string InputText { get; protected set; }

		public string RawDelimiters { get; protected set; }

		public int DelimiterType { get; protected set; }

		public SplitText(SplitTextInput input)
			: base(input)
		{
			InputText = input.InputText;
			RawDelimiters = input.RawDelimiters;
			DelimiterType = input.DelimiterType;
		}

		protected void ValidateArguments()
		{
			if (string.IsNullOrEmpty(InputText))
			{
				throw new ParameterEmptyException("InputText");
			}
			else if (string.IsNullOrEmpty(RawDelimiters))
			{
				throw new ParameterEmptyException("RawDelimiters");
			}
		}

		protected override async Task<SplitTextOutput> ActionBody()
		{
			ValidateArguments();

			List<string> outputArray = new List<string>();

			if (DelimiterType == 0)
			{
				// Empty pieces are dropped, so the keys stay consecutive: "a,,b" split on ","
				// gives {"0": "a", "1": "b"}.
				outputArray.AddRange(InputText.Split(StringDelimiters(RawDelimiters), StringSplitOptions.RemoveEmptyEntries));
			}
			else
			{
				outputArray.AddRange(InputText.Split(CharDelimiters(RawDelimiters), StringSplitOptions.RemoveEmptyEntries));
			}

			Dictionary<string, string> outputDict = new Dictionary<string, string>();
			for (int i = 0; i < outputArray.Count; i++)
			{
				outputDict.Add(i.ToString(), outputArray[i]);
			}

			WriteToLog("The input text has been split into {0} parts.", outputDict.Count);

			return new SplitTextOutput
			{
				Succeded = true,
				Output = outputDict
			};
		}

		protected string[] StringDelimiters(string RawDelimiters)
		{
			// A RawDelimiters made only of line breaks yields an empty array, and String.Split
			// then splits on whitespace.
			return RawDelimiters.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
		}

		protected char[] CharDelimiters(string RawDelimiters)
		{
			// GroupBy keeps keys in order of first occurrence, so ",;," becomes the two delimiters
			// ',' and ';'.
			return RawDelimiters
				.ToArray()
				.GroupBy(
					c => c,
					c => c,
					(c, _) => c
				)
				.ToArray();
		}
	}
}
