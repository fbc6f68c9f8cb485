/*
 * Data contracts for serialized results: a token result whose members use the JSON names success
 * and data, a workflow action output with a Succeded flag, error text and log lines, and a login
 * and password pair.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace FenmeBex.Activities.HWE2013
{
    [DataContract]
    public class TokenResult
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }
        [DataMember(Name = "data")]
        public string Data { get; set; }
    }

    [DataContract]
    public class WFActionOutput
    {
        [DataMember]
        public bool Succeded { get; set; }
        [DataMember]
        public string Error { get; set; }
        [DataMember]
        public List<string> Log { get; set; }
    }

    [DataContract]
    public class LoginPass
    {
        [DataMember]
        public string login;
        [DataMember]
        public string password;
    }
}
