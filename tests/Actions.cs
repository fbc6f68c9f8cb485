using System;
using System.Threading.Tasks;
using FenmeBex.Activities.Common;
using FenmeBex.Activities.Common.HWE2013;
using Newtonsoft.Json.Linq;

namespace FenmeBex.Tests
{
    /// <summary>
    /// Runs an action the way the actions web application does, for a licensed farm and a workflow started by a user.
    /// </summary>
    public static class Actions
    {
        public const string Site = "http://sp.test/sites/wf";
        public const string User = "i:0#.w|contoso\\alice";

        public static async Task<JObject> Run(string className, object fields, Guid? instance = null)
        {
            var body = fields as JObject ?? JObject.FromObject(fields);
            body["ClassName"] = "WelteNo." + className;
            body["TargetUrl"] = Site;
            body["InstanceWfId"] = instance ?? Guid.NewGuid();
            ActionRequestContext.Licensed = true;
            ActionRequestContext.UserId = User;
            var result = await ActionExecutor.RunDirectAction(body.ToString(), typeof(WelteNo.DirectActionWF<,>).Assembly);
            return JObject.Parse(result);
        }
    }
}
