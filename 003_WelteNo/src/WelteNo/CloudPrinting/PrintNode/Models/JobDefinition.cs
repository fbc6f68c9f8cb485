/*
 * Body serialized for a PrintNode job creation; lower-case property names serialize unchanged as
 * field names.
 */
namespace WelteNo.Common.CloudPrinting.PrintNode.Models
{
    public class JobDefinition
    {
        public int printerId { get; set; }
        public string title { get; set; }
        public string contentType { get; set; }
        public string content { get; set; }
        public string source { get; set; }
        public object options { get; set; }
    }
}
