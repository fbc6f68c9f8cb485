// Stand-in for MailChimp.Net (MailChimp API 3.0 client; not served): the API answered 404 for the resource asked for.
using System;

namespace MailChimp.Net.Core
{
    public class MailChimpNotFoundException : Exception
    {
        public MailChimpNotFoundException(string message) : base(message)
        {
        }
    }
}
