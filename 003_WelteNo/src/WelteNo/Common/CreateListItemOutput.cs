using FenmeBex.Activities.Common;

namespace WelteNo
{
    /// <summary>
    /// Variable holds the id string that HandleNewItemCreation gives back.
    /// </summary>
    public class CreateListItemOutput : WFActionOutput
    {
		/// <summary>
		/// Gets created item's ID as variable value
		/// </summary>
        public string Variable { get; set; }
    }
}
