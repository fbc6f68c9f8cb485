// Stand-in for Rebex.Mime.Headers.ContentId (Rebex is paid and not to be used): the Content-ID of a part.
namespace Rebex.Mime.Headers
{
    public class ContentId
    {
        internal ContentId(string id)
        {
            Id = id;
        }

        /// <summary>
        /// The id without its angle brackets, as "cid:" URLs of the HTML body name it.
        /// </summary>
        public string Id { get; private set; }
    }
}
