/*
 * Workflow action that turns numeric print settings and a page-range text into a PrintOptions
 * object and saves it as a store property, from which SubmitJob later restores it to print a
 * document. The constructor copies the input values; ActionBody parses the ranges, casts the
 * integers to the PrintOptions enums and persists the result.
 */
using FenmeBex.Activities.Common;
using WelteNo.Common;
using WelteNo.Common.CloudPrinting;
using WelteNo.Common.Email;
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
namespace WelteNo
{
  public class SetPrintingOptionsInput : WFActionInput
  {
    public int Copies { get; set; }
    public string Pages { get; set; }
    public int Orientation { get; set; }
    public int FitToPage { get; set; }
    public int Duplex { get; set; }
    public int Color { get; set; }
  }
  public class SetPrintingOptionsOutput : WFActionOutput
  {
  }
  [WFAction(ID = "{BB3BCD03-3DA0-45A2-8368-6A58914228B5}")]
  public class SetPrintingOptions : DirectActionWF<SetPrintingOptionsInput, SetPrintingOptionsOutput>
  {
    public int Copies { get; protected set; }
    public string Pages { get; protected set; }
    public int Orientation { get; protected set; }
    public int FitToPage { get; protected set; }
    public int Duplex { get; protected set; }
    public int Color { get; protected set; }
    [WFStoreProperty]
    public PrintOptions PrintOptions { get; protected set; }
    public SetPrintingOptions(SetPrintingOptionsInput input)
    : base(input)
    {
      Color = input.Color;
      Copies = input.Copies;
      Duplex = input.Duplex;
      FitToPage = input.FitToPage;
      Orientation = input.Orientation;
      Pages = input.Pages;
    }
    protected override async Task<SetPrintingOptionsOutput> ActionBody()
    {
      // Each tuple is a start page and an optional end page; an empty or whitespace Pages leaves
      // the list empty, so no ranges are set.
      var parsedRanges = new List<Tuple<int, int?>>();
      // Select is lazy, so the parsing actually runs inside AddRange; keeping that call inside the
      // try turns every parse error into the single format exception below.
      try
      {
        if (!String.IsNullOrWhiteSpace(Pages))
          parsedRanges.AddRange(
            Pages.Split(',')
                    .Select(rangeStr =>
                    {
                      // Example: "1-3,5" gives (1,3) and (5,null); "1-2-3" has three parts and is
                      // rejected, and int.Parse throws on empty or non-numeric parts such as the
                      // middle one in "1,,3".
                      var parts = rangeStr.Split('-');
                      if (parts.Count() > 2)
                        throw new Exception("Error");
                      var start = int.Parse(parts.First());
                      int? end = null;
                      if (parts.Count() == 2)
                      {
                        end = int.Parse(parts.Last());
                        // A descending range such as "5-2" is rejected; equal ends like "4-4"
                        // pass.
                        if (end.Value < start)
                          throw new Exception("Error");
                      }
                      return new Tuple<int, int?>(start, end);
                    })
          );
      }
      catch (Exception ex)
      {
        throw new Exception("Wrong format for page range.", ex);
      }
      PrintOptions = new PrintOptions
      {
        ColorType = (PrintOptions.Color)Color,
        Copies = Copies,
        DuplexType = (PrintOptions.Duplex)Duplex,
        PageOrientationType = (PrintOptions.PageOrientation)Orientation,
        FitToPageType = (PrintOptions.FitToPage)FitToPage,
        PageRanges = parsedRanges
      };

      //save store properties 
      SaveStoreProperties();

      WriteToLog("Printer options have been saved.");

      return new SetPrintingOptionsOutput { Succeded = true };
    }
  }
}
