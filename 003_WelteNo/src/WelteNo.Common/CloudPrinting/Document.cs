namespace WelteNo.Common.CloudPrinting
{
    /// <summary>
    /// A document to print: its content, file name, size and MIME type; the print services take its name and its
    /// content in base64.
    /// </summary>
    public class Document
    {
        public byte[] Data { get; set; }

        public string Filename { get; set; }

        public ulong Size { get; set; }

        public string ContentType { get; set; }

        public string Name
        {
            get { return Filename; }
        }

        public string Content
        {
            get { return System.Convert.ToBase64String(Data); }
        }
    }
}
