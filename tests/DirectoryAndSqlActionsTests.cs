/*
 * Drives the Active Directory, SQL and PowerShell actions with no real directory or SQL Server
 * behind them. The directory actions are pointed at a closed loopback port, so most of them fail
 * with the same not-on-domain message, and a few fail earlier on an empty argument. The SQL tests
 * check the connection-string rules and the connection failure, fill list items from an in-memory
 * DataTable, and make real round trips through an ODBC SQLite file. The PowerShell tests check the
 * written output and the error thrown.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    /// <summary>
    /// No directory or SQL Server answers here: the actions meet a closed loopback port, or fail on
    /// what they check before they call out. SQL runs over ODBC on SQLite, PowerShell in `pwsh`.
    /// </summary>
    public class DirectoryAndSqlActionsTests
    {
        /// <summary>
        /// The message expected from every directory action that passes its argument checks and
        /// then tries to reach the directory.
        /// </summary>
        private const string NotOnDomain = "The local machine is not on the domain.";
        /// <summary>
        /// Port 1 on loopback with Connect Timeout=1 (seconds) makes the connection attempt fail
        /// quickly.
        /// </summary>
        private const string ClosedSqlServer = "Server=127.0.0.1,1;User Id=sa;Password=p;Connect Timeout=1";

        private static async Task AssertFails(string className, string fields, string error, Guid? instance = null)
        {
            // StartsWith lets the tail of a message, such as driver text after "Error connecting
            // to database, ", vary between machines.
            Assert.StartsWith(error, await Actions.Fails(className, JObject.Parse(fields), instance));
        }

        /// <summary>
        /// A null error means the row must succeed; that row is SetADOptions itself.
        /// </summary>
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

            // The same instance is passed, so the action sees the options stored above.
            await AssertFails(className, fields, error, instance);
        }

        [Fact]
        public async Task ExecuteSqlCommandFailsOnAnAbsentServer()
        {
            // SQL Server is the default database type here, and the closed port makes the
            // connection fail.
            await AssertFails("ExecuteSqlCommand", "{SqlCode:'select 1',ConnectionString:'" + ClosedSqlServer + "'}", "Error connecting to database, ");
        }

        /// <summary>
        /// An unknown keyword and integrated security without a login are both rejected while the
        /// connection string is checked.
        /// </summary>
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
            // Without ListUrl the action fails on the missing list before it tries the database;
            // with ListUrl it gets as far as the connection.
            await AssertFails("ExecuteSqlCommandInList", "{SqlCode:'select 1',ConnectionString:'" + ClosedSqlServer + "'}", "Incorrect parameter: ListUrl is NULL or Empty");
            await AssertFails("ExecuteSqlCommandInList", "{SqlCode:'select 1',ConnectionString:'" + ClosedSqlServer + "',ListUrl:'" + Actions.Site + "/Lists/Orders'}", "Error connecting to database, ");
        }

        [Fact]
        public async Task ExecuteSqlCommandInListPutsEachColumnIntoItsMappedOrSameNamedField()
        {
            // The list is made through the CreateList action, but SetFieldValues is then called
            // directly with a DataTable reader instead of a database.
            var listUrl = (string)(await Actions.Run("CreateList", new { Title = "SqlRows", TemplateName = "Custom List" }))["ListUrl"];
            var table = new DataTable();
            foreach (var column in new[] { "Customer", "City", "Region", "Phone" }) table.Columns.Add(column);
            // Region holds "3;#North", which the test expects to become a lookup with id 3.
            table.Rows.Add("Contoso", "Oslo", "3;#North", "555");
            // Mapping lines are split on CRLF and tolerate spaces and case, since "customer" maps
            // the Customer column to Title; Phone maps to Telephone, a field the list does not
            // have, so no Telephone value is expected. City has no mapping and goes to the field
            // with the same name.
            var action = new WelteNo.ExecuteSqlCommandInList(new WelteNo.ExecuteSqlCommandInListInput { TargetUrl = Actions.Site, ColumnMapping = "customer = Title\r\nPhone=Telephone" });
            using (var context = new ClientContext(Actions.Site))
            using (var row = table.CreateDataReader())
            {
                var list = context.Web.GetList(listUrl);
                list.Fields.AddFieldAsXml("<Field Type='Text' Name='City' />", true, AddFieldOptions.DefaultValue);
                list.Fields.AddFieldAsXml("<Field Type='Lookup' Name='Region' />", true, AddFieldOptions.DefaultValue);
                // The added fields are committed before the item is created, so they exist when
                // values are set.
                context.ExecuteQuery();
                var item = list.AddItem(new ListItemCreationInformation());
                // Moves to the only row, the one SetFieldValues reads.
                row.Read();
                action.SetFieldValues(item, list.Fields, row, true);
                item.Update();
                context.ExecuteQuery();

                Assert.Equal(("Contoso", "Oslo", 3, false), ((string)item["Title"], (string)item["City"], ((FieldLookupValue)item["Region"]).LookupId, item.FieldValues.ContainsKey("Telephone")));
            }
        }

        [Fact]
        public async Task ExecuteSqlCommandInListLeavesALookupWithoutAValueEmpty()
        {
            var listUrl = (string)(await Actions.Run("CreateList", new { Title = "SqlNoRegion", TemplateName = "Custom List" }))["ListUrl"];
            var table = new DataTable();
            foreach (var column in new[] { "Customer", "Region" }) table.Columns.Add(column);
            // A DBNull in a lookup column is expected to leave the lookup null instead of failing.
            table.Rows.Add("Contoso", DBNull.Value);
            var action = new WelteNo.ExecuteSqlCommandInList(new WelteNo.ExecuteSqlCommandInListInput { TargetUrl = Actions.Site, ColumnMapping = "Customer=Title" });
            using (var context = new ClientContext(Actions.Site))
            using (var row = table.CreateDataReader())
            {
                var list = context.Web.GetList(listUrl);
                list.Fields.AddFieldAsXml("<Field Type='Lookup' Name='Region' />", true, AddFieldOptions.DefaultValue);
                context.ExecuteQuery();
                var item = list.AddItem(new ListItemCreationInformation());
                row.Read();
                action.SetFieldValues(item, list.Fields, row, true);
                item.Update();
                context.ExecuteQuery();

                Assert.Equal(("Contoso", null), ((string)item["Title"], (FieldLookupValue)item["Region"]));
            }
        }

        [Fact]
        public async Task ExecuteSqlCommandReadsTheRowsOverOdbc()
        {
            // DatabaseType 1 runs the SQL over ODBC; the expected output has one entry per row,
            // keyed from "0", holding only the first column's values.
            var output = await Actions.Ok("ExecuteSqlCommand", new { DatabaseType = 1, ConnectionString = await OrdersDatabase(), SqlCode = "select Customer, City from Orders" });
            Assert.Equal("{\"0\":\"Contoso\",\"1\":\"Fabrikam\"}", output["OutputVariable"].ToString(Newtonsoft.Json.Formatting.None));
        }

        [Fact]
        public async Task ExecuteSqlCommandInListMakesAnItemOfEachRowOverOdbc()
        {
            var listUrl = (string)(await Actions.Ok("CreateList", new { Title = "SqlOrders", TemplateName = "Custom List" }))["ListUrl"];
            var output = await Actions.Ok("ExecuteSqlCommandInList", new { DatabaseType = 1, ConnectionString = await OrdersDatabase(), SqlCode = "select Customer from Orders", ListUrl = listUrl, ColumnMapping = "Customer=Title" });
            using (var context = new ClientContext(Actions.Site))
            {
                var items = context.Web.GetList(listUrl).GetItems(CamlQuery.CreateAllItemsQuery());
                context.Load(items);
                context.ExecuteQuery();
                // RecordsAffected must equal the two rows read, and each row must become one item
                // titled from its Customer value.
                Assert.Equal("2: Contoso, Fabrikam", output["RecordsAffected"] + ": " + string.Join(", ", items.Select(i => i["Title"])));
            }
        }

        /// <summary>
        /// A new SQLite database (over its ODBC driver) with a table of two orders, made by ExecuteSqlCommand.
        /// </summary>
        private static async Task<string> OrdersDatabase()
        {
            // Each call makes a separate SQLite file in the temp folder, named by a new Guid, so
            // no test sees another's Orders table.
            var connectionString = "Driver=SQLite3;Database=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            // The table is created through the action itself, so setup also goes over the ODBC
            // path.
            await Actions.Ok("ExecuteSqlCommand", new { DatabaseType = 1, ConnectionString = connectionString, SqlCode = "create table Orders (Customer text, City text); insert into Orders values ('Contoso', 'Oslo'), ('Fabrikam', 'Bergen')" });
            return connectionString;
        }

        [Fact]
        public async Task ExecutePowerShellScriptAnswersWhatTheScriptWrites()
        {
            // The script writes 2*3, so RunResult is expected to be "6".
            Assert.Equal("6", (string)(await Actions.Ok("ExecutePowerShellScript", new { Script = "$a=2;$b=3;Write-Output ($a*$b)" }))["RunResult"]);
        }

        [Fact]
        public async Task ExecutePowerShellScriptFailsWithTheErrorTheScriptThrows()
        {
            // The first line writes output, the throw stops the script, and the last line never
            // runs; only the thrown error is reported.
            var error = await Actions.Fails("ExecutePowerShellScript", new { Script = "'checked'\nthrow 'No invoices today'\n'never written'" });
            // (?s) lets .* run across line breaks between the exception type and the thrown text.
            Assert.Matches("^Script was executed with errors. System.Management.Automation.RuntimeException: (?s).*No invoices today", error);
        }
    }
}
