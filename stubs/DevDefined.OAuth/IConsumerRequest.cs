// Stand-in for DevDefined.OAuth (OAuth 1.0a consumer library; not served): a signed request being described; its
// ToString() sends it and gives the answer's body.
using System.Collections.Generic;

namespace DevDefined.OAuth.Consumer
{
    public interface IConsumerRequest
    {
        IConsumerRequest ForMethod(string method);
        IConsumerRequest ForUrl(string url);
        IConsumerRequest WithBody(string body);
        IConsumerRequest WithRawContentType(string contentType);
        IConsumerRequest WithQueryParameters(IDictionary<string, string> parameters);
        IConsumerRequest WithHeaders(IDictionary<string, string> headers);
    }
}
