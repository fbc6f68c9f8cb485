// Stand-in for System.Web.Helpers.Json (ASP.NET Web Pages; no served package loads here and Mono has no
// System.Web.Helpers.dll): Decode reads JSON over Newtonsoft into a value whose members are read dynamically; Encode
// writes a value as JSON.
using Newtonsoft.Json;

namespace System.Web.Helpers
{
    public static class Json
    {
        public static dynamic Decode(string value)
        {
            return JsonConvert.DeserializeObject(value);
        }

        public static string Encode(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
