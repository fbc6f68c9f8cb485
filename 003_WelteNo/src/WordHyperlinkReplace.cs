/*
 * Rewrites hyperlinks in a Word document stored in SharePoint and uploads the result over the
 * original file. It replaces a pattern in the link target, in the hyperlink's displayed text, or
 * in both. ActionBody copies the document into memory and walks every hyperlink in the body. For
 * each one it rebuilds the relationship from a possibly changed URI and edits the first text
 * element of each run according to the search mode. CaseReplace performs every substitution,
 * wrapped by a delegate that leaves text untouched when no replacement is given. The upload either
 * overwrites directly or goes through checkout and overwrite check-in.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using FenmeBex.Activities.Common;
using WelteNo.Common;
using Microsoft.SharePoint.Client;
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using HWEActions.Properties;
using File = Microsoft.SharePoint.Client.File;

namespace WelteNo {
	public class WordHyperlinkReplaceInput : WFActionInput {
		public string ItemUrl { get; set; }
		public string ReplacePattern { get; set; }
		public string ReplaceText { get; set; }
		public int MatchCase { get; set; }
		public int SearchMode { get; set; }
		public int ApplyTo { get; set; }
		public int AddNewVersion { get; set; }
	} 
	
	public class WordHyperlinkReplaceOutput : WFActionOutput {
	}
	
	[WFAction(ID = "{8352DC06-B3BC-405B-985B-25EE1D540143}")]
	public class WordHyperlinkReplace : DirectActionWF<WordHyperlinkReplaceInput, WordHyperlinkReplaceOutput> {

		/// <summary>
		/// A nonzero MatchCase means case-sensitive matching, both in the run search and in
		/// CaseReplace.
		/// </summary>
		private bool IsMatchCase => MatchCase != 0;
		private enum SearchModeEnum {
			all,
			first,
			last
		}
		/// <summary>
		/// SearchMode values 0, 1 and 2 map to all, first and last. Other values reach the default
		/// branches, which behave like first.
		/// </summary>
		private SearchModeEnum FindOccurrence {
			get { return (SearchModeEnum) SearchMode; }
			set { SearchMode = (int) value; }
		}
		/// <summary>
		/// ApplyTo 0 edits only link targets, 1 only displayed text, and 2 both; any other value
		/// edits neither.
		/// </summary>
		private bool IsApplyToText => ApplyTo == 1 || ApplyTo == 2;
		private bool IsApplyToURL => ApplyTo == 0 || ApplyTo == 2;
		/// <summary>
		/// AddNewVersion 0 selects a plain overwrite. Any other value wraps the upload in a
		/// checkout and an overwrite check-in.
		/// </summary>
		private bool IsAddNewVersion => AddNewVersion==0;
		

		public string ItemUrl { get; protected set; }
		public string ReplacePattern { get; protected set; }
		public string ReplaceText { get; protected set; }
		public int MatchCase { get; protected set; }
		public int SearchMode { get; protected set; }
		public int ApplyTo { get; protected set; }
		public int AddNewVersion { get; protected set; }
		[WFStoreProperty] public string TokenSharePoint { get; protected set; }
		[WFStoreProperty] public string TokenSPAutoLogon { get; protected set; }
		[WFStoreProperty] public string LoginPassSharePoint { get; protected set; }

		public WordHyperlinkReplace(WordHyperlinkReplaceInput input)
			: base(input) {
			ItemUrl = input.ItemUrl;
			ReplacePattern = input.ReplacePattern;
			ReplaceText = input.ReplaceText;
			MatchCase = input.MatchCase;
			SearchMode = input.SearchMode;
			ApplyTo = input.ApplyTo;
			AddNewVersion = input.AddNewVersion;
		}

		protected override async Task<WordHyperlinkReplaceOutput> ActionBody() {
			ValidateArguments();

			using (var SP = new SharePoint(SharePointSession))
			{
				Microsoft.SharePoint.Client.File file = await SP.Web.GetFileByServerRelativeUrlAsync(ItemUrl);
				using (MemoryStream wordDocument = new MemoryStream())
				{
					var fileDownloadInfo = await ActivityFunctions.DownloadFileAsync(file, await CreateCredentialsAsync());

					(await fileDownloadInfo.GetStream()).CopyTo(wordDocument);

					wordDocument.Flush();

					using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(wordDocument, true))
					{
						MainDocumentPart mainPart = wordDoc.MainDocumentPart;

						if (mainPart?.Document != null)
						{
							// Returns source unchanged when the replacement text is null.
							// Otherwise it replaces every occurrence of ReplacePattern in source.
							var replaceAction = (Func<string, string, string>)((source, text) => text == null ? source : CaseReplace(source, ReplacePattern, text, IsMatchCase));
							
							foreach (Hyperlink hLink in mainPart.Document.Body.Descendants<Hyperlink>()) {
								// Hyperlinks without a relationship id, such as internal anchors,
								// are skipped. So are ids with no matching hyperlink relationship.
								if (hLink.Id == null) continue;
								var relation =
									mainPart.HyperlinkRelationships.FirstOrDefault(
										(a) => a.Id == (string)hLink.Id);
								if (relation == null) continue;

								string newUri;
								if (IsApplyToURL)
									newUri = replaceAction(relation.Uri.OriginalString, ReplaceText);
								else
									newUri = relation.Uri.OriginalString;

								// Whenever TryCreate accepts the resulting URI, the hyperlink is
								// repointed to a newly added external relationship, whether or not
								// the URI changed.
								var newUriHandled = new Uri(newUri, UriKind.RelativeOrAbsolute);
								if (Uri.TryCreate(newUriHandled.IsAbsoluteUri ? newUriHandled.AbsoluteUri : newUriHandled.OriginalString, UriKind.RelativeOrAbsolute, out var res)) {
									hLink.Id = mainPart.AddHyperlinkRelationship(res, true).Id;
								}

								// Only runs directly under the hyperlink, and only each run's
								// first Text element, are searched. As a result, first and last
								// apply per run rather than per hyperlink.
								foreach (Run run in hLink.Elements<Run>()) {
									Text runText = run.GetFirstChild<Text>();
									if (runText != null) {
										string newText;
										int iReplace = -1;
										var currentIndex = 0;
										do {
											// Without text editing, iReplace stays -1 and the loop
											// ends after one pass.
											if (IsApplyToText) {
												iReplace = runText.Text.IndexOf(ReplacePattern,
													currentIndex,
													IsMatchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
											}

											if (iReplace >= 0) {
												switch (FindOccurrence) {
													// Last mode ignores the forward match position and
													// replaces the final occurrence in the run, found
													// with LastIndexOf over the whole text.
													case SearchModeEnum.last:
														currentIndex = runText.Text.LastIndexOf(ReplacePattern,
															IsMatchCase
																? StringComparison.Ordinal
																: StringComparison.OrdinalIgnoreCase);
														newText = runText.Text.Left(currentIndex) +
																	replaceAction(
																		runText.Text.Substring(currentIndex, ReplacePattern.Length),
																		ReplaceText) +
																	runText.Text.Right(currentIndex + ReplacePattern.Length);
														break;
													case SearchModeEnum.all:
													case SearchModeEnum.first:
													default:
														// The matched span goes through replaceAction, so a
														// case-insensitive hit such as "OLD" is still
														// replaced by CaseReplace's ignore-case regex.
														newText = runText.Text.Left(iReplace) +
																	replaceAction(
																		runText.Text.Substring(iReplace, ReplacePattern.Length),
																		ReplaceText) +
																	runText.Text.Right(iReplace + ReplacePattern.Length);
														break;
												}
												runText.Text = newText;
												// In all mode the search resumes after the inserted
												// text, so a replacement that contains the pattern
												// is not rescanned. For "a-a" with pattern "a" and
												// text "bb", the run becomes "bb-a" and the search
												// resumes at 2. It then becomes "bb-bb" and resumes
												// at 5, where no match ends the loop. A null
												// ReplaceText leaves the text unchanged and skips
												// ahead by the pattern length.
												if (FindOccurrence == SearchModeEnum.all)
													currentIndex = iReplace + (ReplaceText ?? ReplacePattern).Length;
												else
													iReplace = -1;
											} else
											switch (FindOccurrence) {
												case SearchModeEnum.all:
													currentIndex = runText.Text.Length;
													break;
												case SearchModeEnum.first:
												case SearchModeEnum.last:
													default:
													iReplace = -1;
													break;
											}
										}
										while (iReplace >= 0 && currentIndex >= 0);
									}
								}
							}
						}

						mainPart.Document.Save();

					}//using wordDocument

					wordDocument.Seek(0, System.IO.SeekOrigin.Begin);

					FileCreationInformation fileCreateInfo = new FileCreationInformation()
					{
						Url = file.ServerRelativeUrl,
						Overwrite = true,
						ContentStream = new NoCloseStreamDecorator(wordDocument)
					};
					wordDocument.Position = 0;

					// Both paths only queue their requests; the ExecuteQuery below sends them
					// together.
					if (IsAddNewVersion)
					{
						SP.Web.RootFolder.Files.Add(fileCreateInfo);

					}
					else 
						{
						// The check-in uses OverwriteCheckIn, which replaces the current version
						// rather than adding a new minor or major one.
						file.CheckOut();
						SP.Web.RootFolder.Files.Add(fileCreateInfo);
						file.CheckIn(string.Empty, CheckinType.OverwriteCheckIn);
					}
					SP.cnt.ExecuteQuery();
				}


			}

				return new WordHyperlinkReplaceOutput { };
			}

		/// <summary>
		/// The item URL and the pattern must both be non-blank. ReplaceText may be null, which
		/// turns every replacement into a no-op.
		/// </summary>
		private void ValidateArguments() {
			if (string.IsNullOrWhiteSpace(ItemUrl))
				throw new ParameterEmptyException("ItemUrl");

			if (string.IsNullOrWhiteSpace(ReplacePattern))
				throw new ParameterEmptyException("ReplacePattern");

		}

		/// <summary>
		/// Culture-aware containment test that is case-sensitive when isMatchCase is true.
		/// </summary>
		protected static bool CaseContains(string text, string value, bool isMatchCase) {
			var compare = isMatchCase ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase;
			return text.IndexOf(value, compare) >= 0;
		}

		/// <summary>
		/// Case-sensitive mode uses ordinal string.Replace. Otherwise the search text is
		/// regex-escaped and each "$" in the replacement is doubled so it is inserted literally,
		/// e.g. replacement "$1" stays "$1" instead of naming a group.
		/// </summary>
		protected static string CaseReplace(string text, string search, string replacement, bool isMatchCase) {
			if (isMatchCase)
				return text.Replace(search, replacement);
			else
				return
					Regex.Replace(
						text,
						Regex.Escape(search),
						replacement.Replace("$", "$$"),
						RegexOptions.IgnoreCase);
		}
	}
}
