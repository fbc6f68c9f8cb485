namespace WelteNo.Common.CloudPrinting.PrintNode.Models
{
    /// <summary>
    /// Lowercase names bind straight to the JSON keys. Fields that are not listed are ignored when
    /// deserializing.
    /// </summary>
    public class Job
    {
        public string title { get; set; }
        public string state { get; set; } // "done" state if the print job has been done
    }
}
