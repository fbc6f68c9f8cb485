/*
 * Saves a set of regular expression flags for later text actions. SetRegexOptions copies five
 * booleans from its input into a new HWERegexOptions and saves it as its REOptions store property.
 * ReplaceText restores the same property and converts it with ToRegexOptions.
 */
using FenmeBex.Activities.Common;
using Microsoft.SharePoint.Client;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace WelteNo
{
	public class SetRegexOptionsInput : WFActionInput
	{
		public bool IgnoreCase { get; set; }
		public bool CultureInvariant { get; set; }
		public bool Multiline { get; set; }
		public bool Singleline { get; set; }
		public bool RightToLeft { get; set; }
	}

	public class SetRegexOptionsOutput : WFActionOutput
	{
	}

	/// <summary>
	/// Five flags that map one-to-one onto RegexOptions; a new instance starts with IgnoreCase and
	/// CultureInvariant on and the rest off.
	/// </summary>
	public class HWERegexOptions
	{
		public HWERegexOptions()
		{
			IgnoreCase = true;
			CultureInvariant = true;
			Singleline = false;
			Multiline = false;
			RightToLeft = false;
		}

		public bool IgnoreCase { get; set; }
		public bool CultureInvariant { get; set; }
		public bool Multiline { get; set; }
		public bool Singleline { get; set; }
		public bool RightToLeft { get; set; }

		public RegexOptions ToRegexOptions()
		{
			// Flags are OR-ed onto None, so the defaults give IgnoreCase | CultureInvariant (1 |
			// 512 = 513), and all flags off gives None.
			RegexOptions options = RegexOptions.None;
			if (IgnoreCase)
			{
				options |= RegexOptions.IgnoreCase;
			}

			if (CultureInvariant)
			{
				options |= RegexOptions.CultureInvariant;
			}

			if (Singleline)
			{
				options |= RegexOptions.Singleline;
			}

			if (Multiline)
			{
				options |= RegexOptions.Multiline;
			}

			if (RightToLeft)
			{
				options |= RegexOptions.RightToLeft;
			}
			return options;
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();

			// Only the first entry skips the separator, so the defaults print as "ignore case:
			// yes, culture invariant: yes, multiline: no, singleline: no, rtl: no".
			Append(sb, "ignore case", IgnoreCase, false);
			Append(sb, "culture invariant", CultureInvariant);
			Append(sb, "multiline", Multiline);
			Append(sb, "singleline", Singleline);
			Append(sb, "rtl", RightToLeft);

			return sb.ToString();
		}

		private void Append(StringBuilder sb, string key, bool value, bool addSeparator = true)
		{
			if (addSeparator)
			{
				sb.Append(", ");
			}
			sb.Append(key);
			sb.Append(": ");
			sb.Append(value ? "yes" : "no");
		}
	}

	[WFAction(ID = "{7223BF42-96BE-4531-BD5E-BB0C04CC4396}")]
	public class SetRegexOptions : DirectActionWF<SetRegexOptionsInput, SetRegexOptionsOutput>
	{
		public bool IgnoreCase { get; protected set; }
		public bool CultureInvariant { get; protected set; }
		public bool Multiline { get; protected set; }
		public bool Singleline { get; protected set; }
		public bool RightToLeft { get; protected set; }

		[WFStoreProperty]
		public HWERegexOptions REOptions { get; protected set; }

		public SetRegexOptions(SetRegexOptionsInput input)
			: base(input)
		{
			IgnoreCase = input.IgnoreCase;
			CultureInvariant = input.CultureInvariant;
			Multiline = input.Multiline;
			Singleline = input.Singleline;
			RightToLeft = input.RightToLeft;
		}

		protected override async Task<SetRegexOptionsOutput> ActionBody()
		{
			// The initializer runs after the constructor, so every input value, including false,
			// overrides the instance defaults.
			REOptions = new HWERegexOptions()
			{
				IgnoreCase = IgnoreCase,
				CultureInvariant = CultureInvariant,
				Multiline = Multiline,
				Singleline = Singleline,
				RightToLeft = RightToLeft
			};

			// REOptions must be assigned before SaveStoreProperties so that the new flags are what
			// gets stored.
			SaveStoreProperties();
			WriteToLog("Regex options were saved.");

			return new SetRegexOptionsOutput
			{
				Succeded = true
			};
		}
	}
}
