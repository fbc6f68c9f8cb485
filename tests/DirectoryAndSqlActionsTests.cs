using System;
using System.Data;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    /// <summary>
    /// No directory or SQL Server answers here: the actions meet a closed loopback port, or fail on
    /// what they check before they call out.
    /// </summary>
    public class DirectoryAndSqlActionsTests
    {
        private const string NotOnDomain = "The local machine is not on the domain.";
        private const string ClosedSqlServer = "Server=127.0.0.1,1;User Id=sa;Password=p;Connect Timeout=1";

        private static async Task AssertFails(string className, string fields, string error, Guid? instance = null)
        {
            Assert.StartsWith(error, await Actions.Fails(className, JObject.Parse(fields), instance));
        }

        [Theory]
        [InlineData("SetADOptions", "{ForestOption:1}", null)]
        [InlineData("AddMemberToActiveDirectoryGroup", "{UserLogonName:'jdoe',GroupLogonName:'Sales'}", NotOnDomain)]
        [InlineData("ChangeActiveDirectoryAccountSettings", "{UserLogonName:'jdoe',AccountEnable:1}", NotOnDomain)]
        [InlineData("ChangeActiveDirectoryGroupSettings", "{LogonName:'Sales',GroupType:1}", NotOnDomain)]
        [InlineData("CreateGroupInActiveDirectory", "{Container:'OU=Groups',LogonName:'Sales'}", NotOnDomain)]
        [InlineData("CreateMailContactInActiveDirectory", "{Container:'OU=Contacts',LogonName:'jdoe',ContactDisplayName:'J',ExternalEmail:'j@x.test'}", NotOnDomain)]
        [InlineData("CreateUserInActiveDirectory", "{Container:'OU=Staff',LogonName:'jdoe',FirstName:'J',LastName:'Doe'}", NotOnDomain)]
        [InlineData("FindUserInActiveDirectory", "{UserName:'jdoe'}", NotOnDomain)]
        [InlineData("FindUserInActiveDirectoryByQuery", "{QueryType:0,Query:''}", "Parameter 'Query' is empty.")]
        [InlineData("GetActiveDirectoryGroupsWhereUserIsMember", "{UserAccountName:'jdoe'}", NotOnDomain)]
        [InlineData("RemoveMemberFromActiveDirectoryGroup", "{UserLogonName:'jdoe',GroupLogonName:'Sales'}", NotOnDomain)]
        [InlineData("RemoveUserFromActiveDirectory", "{LogonName:''}", "Parameter 'LogonName' is empty.")]
        [InlineData("SetUserAttributeInActiveDirectory", "{UserAccountName:'jdoe',AttributeName:'mail'}", NotOnDomain)]
        [InlineData("SetUserMVAttributeInActiveDirectory", "{UserAccountName:'jdoe',AttributeName:'otherMailbox',AttributeValue:{}}", NotOnDomain)]
        [InlineData("SetUserPasswordInActiveDirectory", "{UserLogonName:'jdoe',UserPassword:'p'}", NotOnDomain)]
        [InlineData("GetEmailsOfActiveDirectoryGroupMembers", "{GroupAccountName:'Sales'}", NotOnDomain)]
        [InlineData("GetUserAttributeFromActiveDirectory", "{UserAccountName:'DOM\\\\j*doe',AttributeName:'mail'}", NotOnDomain)]
        [InlineData("GetUserMVAttributeFromActiveDirectory", "{UserAccountName:'i:0#.w|dom\\\\jdoe',AttributeName:'otherMailbox'}", NotOnDomain)]
        [InlineData("GetUserManagerFromActiveDirectory", "{UserAccountName:'jdoe@dom.test'}", NotOnDomain)]
        [InlineData("MoveAdUserIntoOu", "{LogonName:'jdoe',OU:'OU=Staff'}", NotOnDomain)]
        [InlineData("RemoveGroupFromActiveDirectory", "{LogonName:'Sales (old)'}", NotOnDomain)]
        public async Task ActiveDirectoryActions(string className, string fields, string error)
        {
            var instance = Guid.NewGuid();
            await Actions.Ok("SetADOptions", new { ForestOption = 2, ForestName = "127.0.0.1:1" }, instance);
            if (error == null)
            {
                await Actions.Ok(className, JObject.Parse(fields), instance);
                return;
            }

            await AssertFails(className, fields, error, instance);
        }

        [Fact]
        public async Task ExecuteSqlCommandFailsOnAnAbsentServer()
        {
            await AssertFails("ExecuteSqlCommand", "{SqlCode:'select 1',ConnectionString:'" + ClosedSqlServer + "'}", "Error connecting to database, ");
        }

        [Theory]
        [InlineData("{SqlCode:'select 1',ConnectionString:'Server=db;Bogus=1'}", "Connection string is invalid, Keyword not supported: 'bogus'.")]
        [InlineData("{SqlCode:'select 1',ConnectionString:'Server=db;Integrated Security=true'}", "You must specify SQL Server login and password to use integrated security mode.")]
        public async Task ExecuteSqlCommandChecksTheConnectionString(string fields, string error)
        {
            await AssertFails("ExecuteSqlCommand", fields, error);
        }

        [Fact]
        public async Task ExecuteSqlCommandInListNeedsTheListAndFailsOnAnAbsentServer()
        {
            await AssertFails("ExecuteSqlCommandInList", "{SqlCode:'select 1',ConnectionString:'" + ClosedSqlServer + "'}", "Incorrect parameter: ListUrl is NULL or Empty");
            await AssertFails("ExecuteSqlCommandInList", "{SqlCode:'select 1',ConnectionString:'" + ClosedSqlServer + "',ListUrl:'" + Actions.Site + "/Lists/Orders'}", "Error connecting to database, ");
        }

        [Fact]
        public async Task ExecuteSqlCommandInListPutsEachColumnIntoItsMappedOrSameNamedField()
        {
            var listUrl = (string)(await Actions.Run("CreateList", new { Title = "SqlRows", TemplateName = "Custom List" }))["ListUrl"];
            var table = new DataTable();
            foreach (var column in new[] { "Customer", "City", "Region", "Phone" }) table.Columns.Add(column);
            table.Rows.Add("Contoso", "Oslo", "3;#North", "555");
            var action = new WelteNo.ExecuteSqlCommandInList(new WelteNo.ExecuteSqlCommandInListInput { TargetUrl = Actions.Site, ColumnMapping = "customer = Title\r\nPhone=Telephone" });
            using (var context = new ClientContext(Actions.Site))
            using (var row = table.CreateDataReader())
            {
                var list = context.Web.GetList(listUrl);
                list.Fields.AddFieldAsXml("<Field Type='Text' Name='City' />", true, AddFieldOptions.DefaultValue);
                list.Fields.AddFieldAsXml("<Field Type='Lookup' Name='Region' />", true, AddFieldOptions.DefaultValue);
                context.ExecuteQuery();
                var item = list.AddItem(new ListItemCreationInformation());
                row.Read();
                action.SetFieldValues(item, list.Fields, row, true);
                item.Update();
                context.ExecuteQuery();

                Assert.Equal(("Contoso", "Oslo", 3, false), ((string)item["Title"], (string)item["City"], ((FieldLookupValue)item["Region"]).LookupId, item.FieldValues.ContainsKey("Telephone")));
            }
        }

        [Fact]
        public async Task ExecutePowerShellScriptReachesThePowerShellStandIn()
        {
            var result = await Actions.Run("ExecutePowerShellScript", JObject.Parse("{Script:'Get-Date'}"));
            Assert.False((bool)result["Succeded"]);
            Assert.StartsWith("Script was executed with errors. System.Management.Automation.RuntimeException: PowerShell does not run on this machine", (string)result["Error"]);
            Assert.Contains(result["Log"], line => ((string)line).Contains("Script failed."));
        }
    }
}
