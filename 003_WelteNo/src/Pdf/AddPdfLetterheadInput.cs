using FenmeBex.Activities.Common;

namespace WelteNo {
  /// <summary>
  /// PDF letterhead input parameters
  /// </summary>
  public class AddPdfLetterheadInput : WFActionInput {
    /// <summary>
    /// Gets or sets the letterhead URL.
    /// </summary>
    /// <value>The letterhead URL.</value>
    public string LetterheadUrl { get; set; }

    /// <summary>
    /// Gets or sets the pdf file URL.
    /// </summary>
    /// <value>The pdf file URL.</value>
    public string PdfFileUrl { get; set; }

    /// <summary>
    /// Gets or sets the start page.
    /// </summary>
    /// <value>The start page.</value>
    public int StartPage { get; set; }

    /// <summary>
    /// Gets or sets the end page.
    /// </summary>
    /// <value>The end page.</value>
    public int EndPage { get; set; }

    /// <summary>
    /// Gets or sets the interval page.
    /// </summary>
    /// <value>The interval page.</value>
    public int IntervalPage { get; set; }
    /// <summary>
    /// Gets or sets the login pass token.
    /// </summary>
    /// <value>The login pass token.</value>
    public string TokenOrLoginPass { get; set; }
  }
}
