/*
 * Replaces every match of a regular expression in InputText and returns the result. Options come
 * from REOptions, which ActionBody restores with RestoreStoreProperties before validation. If
 * REOptions is still null after that, default options are created and logged.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WelteNo
{
	[WFAction(ID = "{8A613EFA-F53D-4831-80E5-993E4A76DA75}")]
	public class ReplaceText : DirectActionWF<ReplaceTextInput, ReplaceTextOutput>
	{
		public string ReplacementText { get; protected set; }
		public string InputText { get; protected set; }
		public string Pattern { get; protected set; }

		[WFStoreProperty]
		public HWERegexOptions REOptions { get; protected set; }

		public ReplaceText(ReplaceTextInput input)
			: base(input)
		{
			ReplacementText = input.ReplacementText;
			InputText = input.InputText;
			Pattern = input.Pattern;
		}

		public void ValidateArguments()
		{
			if (string.IsNullOrEmpty(InputText))
			{
				throw new ParameterEmptyException("InputText");
			}

			if (string.IsNullOrWhiteSpace(Pattern))
			{
				throw new ParameterEmptyException("Pattern");
			}

			// A null replacement is turned into an empty string so Match.Result always receives a
			// value; matches are then simply removed.
			if (string.IsNullOrEmpty(ReplacementText))
			{
				ReplacementText = "";
			}

			if (REOptions == null)
			{
				REOptions = new HWERegexOptions();
				WriteToLog(string.Format("Cannot find regular expression options. Using default options: {0}", REOptions));
			}
		}

		protected override async Task<ReplaceTextOutput> ActionBody()
		{
			RestoreStoreProperties();

			ValidateArguments();

			int match_count = 0;

			string output_text = Regex.Replace(
				InputText,
				Pattern,
				m =>
				{
					match_count++;
					return m.Result(ReplacementText);
				},
				REOptions.ToRegexOptions()
			);

			if (match_count > 0)
			{
				WriteToLog("The text pattern has been replaced.");
			}
			else
			{
				WriteToLog("The text pattern wasn't found in the specified string.");
			}

			return new ReplaceTextOutput
			{
				Succeded = true,
				OutputText = output_text
			};
		}
	}
}
