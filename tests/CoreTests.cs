/*
 * Tests the shared plumbing that every action goes through: the HTTP host and its license header,
 * the license flag of the direct executor, the check of required arguments, options stored per
 * workflow instance, and the check of an authentication container against its target. Most tests
 * run actions through the Actions helper. One starts an ActionsHost on a free loopback port and
 * posts raw JSON to it.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using FenmeBex.Activities.Common.HWE2013;
using FenmeBex.Activities.DTO;
using FenmeBex.Activities.Host;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    public class CoreTests
    {
        [Fact]
        public async Task HostRunsLicensedCallsAndRefusesOthers()
        {
            // A free port keeps this host from clashing with anything else listening on the
            // machine.
            var prefix = "http://127.0.0.1:" + Actions.FreePort() + "/";
            using (var host = new ActionsHost(prefix))
            using (var client = new HttpClient())
            {
                host.Start();
                // JoinText joins the Input values in key order with Delimiter, so "a" and "b" with
                // "-" give "a-b".
                const string body = "{\"ClassName\":\"WelteNo.JoinText\",\"TargetUrl\":\"http://sp.test/\",\"InstanceWfId\":\"6f1c3a52-1b0e-4a43-9d1e-3f3c2b4f5a61\",\"Delimiter\":\"-\",\"Input\":{\"0\":\"a\",\"1\":\"b\"}}";

                var licensed = new HttpRequestMessage(HttpMethod.Post, prefix + "api/actions/rundirect") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
                licensed.Headers.Add("hp-licensed", "True");
                // With logging turned off in the header, the test expects the Log array to be
                // empty.
                licensed.Headers.Add("hp-whl-logging", "False");
                var output = JObject.Parse(await (await client.SendAsync(licensed)).Content.ReadAsStringAsync());
                Assert.True((bool)output["Succeded"]);
                Assert.Equal("a-b", (string)output["OutputText"]);
                Assert.Empty(output["Log"]);

                var unlicensed = new HttpRequestMessage(HttpMethod.Post, prefix + "api/actions/rundirect") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
                // The same body with hp-licensed False must be refused, and the error must mention
                // the license.
                unlicensed.Headers.Add("hp-licensed", "False");
                var refused = JObject.Parse(await (await client.SendAsync(unlicensed)).Content.ReadAsStringAsync());
                Assert.False((bool)refused["Succeded"]);
                Assert.Contains("license", (string)refused["Error"]);

                // The status endpoint answers 200 on a plain GET.
                Assert.Equal(HttpStatusCode.OK, (await client.GetAsync(prefix + "api/actions/status")).StatusCode);
            }
        }

        [Fact]
        public async Task ActionIsNotRunWithoutLicence()
        {
            // Sets the static license flag that RunDirectAction reads, so the call below runs with
            // no license.
            ActionRequestContext.Licensed = false;
            var output = JObject.Parse(await FenmeBex.Activities.Common.ActionExecutor.RunDirectAction(
                "{\"ClassName\":\"WelteNo.GetStringLength\",\"TargetUrl\":\"http://sp.test/\",\"InputText\":\"abc\"}",
                typeof(WelteNo.DirectActionWF<,>).Assembly));
            Assert.False((bool)output["Succeded"]);
            Assert.Contains("not licensed", (string)output["Error"]);
        }

        [Fact]
        public async Task EmptyRequiredFieldFailsWithItsName()
        {
            // An empty required field fails before the action runs, and the same message is also
            // the first log entry.
            var output = await Actions.Run("CaptureText", new { InputText = "", Pattern = "a" });
            Assert.False((bool)output["Succeded"]);
            Assert.Equal("Parameter 'InputText' is empty.", (string)output["Error"]);
            Assert.Contains("Parameter 'InputText' is empty.", (string)output["Log"][0]);
        }

        [Fact]
        public async Task ActionChecksItsArgumentsBeforeItsBody()
        {
            // Both actions reject bad arguments (an empty title, a URL that cannot be parsed)
            // before their body runs.
            Assert.Equal("Parameter 'Title' is empty.", await Actions.Fails("RenameSiteAtUrl", new { Url = Actions.Site, Title = "" }));
            Assert.Equal("The specified Url is invalid.", await Actions.Fails("SetSPAdminUrl", new { SPAdminUrl = "not a url" }));
        }

        [Fact]
        public async Task StoredOptionsReachLaterActionsOfTheSameInstanceOnly()
        {
            var instance = Guid.NewGuid();
            // IgnoreCase false is stored under this instance id only.
            var saved = await Actions.Run("SetRegexOptions", new { IgnoreCase = false }, instance);
            Assert.True((bool)saved["Succeded"]);

            // In the same instance matching is case-sensitive, so "B" finds nothing in "abc" and
            // the output is null.
            var sameInstance = await Actions.Run("CaptureText", new { InputText = "abc", Pattern = "B" }, instance);
            Assert.Null((string)sameInstance["OutputText"]);
            // Without an instance id the stored option does not apply, and "B" matches "b", so by
            // default matching ignores case.
            var otherInstance = await Actions.Run("CaptureText", new { InputText = "abc", Pattern = "B" });
            Assert.Equal("b", (string)otherInstance["OutputText"]);
        }

        [Fact]
        public async Task SetAuthenticationChecksContainerAgainstTarget()
        {
            var instance = Guid.NewGuid();
            // ToBase64 gives the form of a LoginPass container that SetAuthentication takes in
            // TokenOrLoginPass.
            var loginPass = new HPContainer { Type = ContainerType.LoginPass, Data = "{\"Login\":\"u\",\"Password\":\"p\"}" }.ToBase64();
            var saved = await Actions.Run("SetAuthentication", new { TokenOrLoginPass = loginPass, AuthTarget = 8 }, instance);
            Assert.True((bool)saved["Succeded"], (string)saved["Error"]);

            // The same container with target 99 must be refused as an invalid authentication
            // target.
            var wrongTarget = await Actions.Run("SetAuthentication", new { TokenOrLoginPass = loginPass, AuthTarget = 99 }, instance);
            Assert.False((bool)wrongTarget["Succeded"]);
            Assert.Contains("Invalid authentication target", (string)wrongTarget["Error"]);
        }
    }
}
