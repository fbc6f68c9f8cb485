// Stand-in servers for the web services the actions call: the answer of a service.
using System.Text;
using Newtonsoft.Json;

namespace StandIns.WebServices
{
    public class ServiceResponse
    {
        public int Status { get; set; }

        public string ContentType { get; set; }

        public byte[] Body { get; set; }

        public static ServiceResponse Json(object value, int status = 200)
        {
            return new ServiceResponse { Status = status, ContentType = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)) };
        }

        public static ServiceResponse Empty(int status)
        {
            return new ServiceResponse { Status = status, ContentType = "text/plain", Body = new byte[0] };
        }
    }
}
