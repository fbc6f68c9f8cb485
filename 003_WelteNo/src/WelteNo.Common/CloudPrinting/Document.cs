namespace WelteNo.Common.CloudPrinting
{
    /// <summary>
    /// A document to print: its name, MIME type and content in base64.
    /// </summary>
    public class Document
    {
        public string Name { get; set; }

        public string ContentType { get; set; }

        public string Content { get; set; }
    }
}
