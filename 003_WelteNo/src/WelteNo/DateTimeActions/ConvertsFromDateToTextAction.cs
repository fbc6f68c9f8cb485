/*
 * Turns a date into text in one of two ways. When DateFormat is the literal "User Date and Time
 * Format", it uses the site's short date pattern and time format, read through a SharePoint
 * connection, on a date shifted by the current user's time-zone offset. Otherwise DateFormat is
 * passed straight to DateTime.ToString. DateTime.MinValue yields empty text in both paths, and any
 * exception yields Succeded false with empty text.
 */
namespace WelteNo
{
	using System;
	using FenmeBex.Activities.Common;
	using Microsoft.SharePoint.Client;
    using Microsoft.SharePoint.Client.UserProfiles;
    using System.Threading.Tasks;

	public class ConvertsFromDateToTextInput : WFActionInput
	{
		public DateTime InputDate { get; set; }
		public String DateFormat { get; set; }
		public String TokenOrLoginPass { get; set; }
		public String SiteUrl { get; set; }
	}

	public class ConvertsFromDateToTextOutput : WFActionOutput
	{
		public String OutputText { get; set; }
	}

	[WFAction(ID = "{60EECAF6-DFE7-4DE3-89F0-C4D838822157}")]
	public class ConvertsFromDateToText : DirectActionWF<ConvertsFromDateToTextInput, ConvertsFromDateToTextOutput>, ISPWF
	{
		public DateTime InputDate { get; protected set; }
		public String DateFormat { get; protected set; }
		public String TokenOrLoginPass { get; set; }
		public String SiteUrl { get; set; }

        [WFStoreProperty]
        public string TokenSharePoint { get; protected set; }

		[WFStoreProperty]
		public string TokenSPAutoLogon { get; protected set; }

		[WFStoreProperty]
		public string LoginPassSharePoint { get; protected set; }

		public ConvertsFromDateToText(ConvertsFromDateToTextInput input)
			: base(input)
		{
			InputDate = input.InputDate;
			DateFormat = input.DateFormat;
			TokenOrLoginPass = input.TokenOrLoginPass;
			SiteUrl = input.SiteUrl;
		}

		protected override async Task<ConvertsFromDateToTextOutput> ActionBody()
		{
			try
			{
				// The comparison is exact and case-sensitive, so any other spelling falls through
				// to the plain format-string path.
				if (this.DateFormat == "User Date and Time Format")
				{
					DateTime Input = this.InputDate;

					using (SharePoint SP = new SharePoint(this, TokenOrLoginPass, this.SiteUrl))
					{
                        DateTimeInfo DateTimeInfo = await SP.GetDateTimeInfo();
                        string TimeFormat = DateTimeInfo.Format;
						int Bias = await SP.GetCurrentUserTimeZoneShift();

						// Subtracts the offset in minutes, so a Bias of 60 turns 13:00 into 12:00.
						var TimeForFormatting = Input.AddMinutes(-Bias);

						// The empty-date check runs only after both SharePoint lookups. A lookup
						// failure therefore reaches the catch even for DateTime.MinValue.
						if (this.InputDate == DateTime.MinValue)
						{
							return new ConvertsFromDateToTextOutput() { Succeded = true, OutputText = "" };
						}
						else
						{
							// Joins the date and time patterns with a space and prefixes every
							// "tt" with "% ". For example, "M/d/yyyy" plus "h:mm tt" becomes
							// "M/d/yyyy h:mm % tt" before formatting.
							var outputText = TimeForFormatting.ToString(String.Format("{0} {1}", DateTimeInfo.ShortDatePattern, TimeFormat).Replace("tt", "% tt"));
							return new ConvertsFromDateToTextOutput() { Succeded = true, OutputText = outputText };
						}
					}
				}

				else
				{
					if (this.InputDate == DateTime.MinValue)
					{
						return new ConvertsFromDateToTextOutput() { Succeded = true, OutputText = "" };
					}
					else
					{
						// DateFormat works as a standard or custom .NET format string, and a null
						// or empty one falls back to "G". An invalid format throws
						// FormatException, which the catch below turns into a failed result.
						var outputText = this.InputDate.ToString(DateFormat);
						return new ConvertsFromDateToTextOutput() { Succeded = true, OutputText = outputText };
					}
				}
			}

			catch
			{
				// Swallows every exception type without logging, so callers see only Succeded
				// false and an empty string.
				return new ConvertsFromDateToTextOutput() { Succeded = false, OutputText = "" };
			}
		}
	}
}
