// Stand-in for Rebex.Mime.Headers.ContentType (Rebex is paid and not to be used): the Content-Type of a part and its
// parameters, over MimeKit's.
namespace Rebex.Mime.Headers
{
    public class ContentType
    {
        private readonly MimeKit.ContentType contentType;

        internal ContentType(MimeKit.ContentType contentType)
        {
            this.contentType = contentType;
        }

        /// <summary>
        /// The value of each parameter by name (null for one the header lacks).
        /// </summary>
        public MimeKit.ParameterList Parameters
        {
            get { return contentType.Parameters; }
        }
    }
}
