/*
 * One PrintNode printer as deserialized from the printer listing endpoints.
 */
namespace WelteNo.Common.CloudPrinting.PrintNode.Models
{
    public class Printer
    {
        public int id { get; set; }
        public string name { get; set; }
        public string description { get; set; }
        public string state { get; set; } // "online"/"offline"/"unknown"
    }
}
