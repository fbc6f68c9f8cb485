/*
 * Checks how e-mail macros are found and replaced, and how the POP3 receiver fails. A macro is
 * text between the prefix and suffix given in MacroSettings. FindAndReplace passes each macro name
 * to a callback and puts the callback's result in place of the macro. Find only passes the names
 * to its callback.
 */
using System;
using FenmeBex.Activities.Shared.Email;
using WelteNo.Common.Email;
using WelteNo.Common.Email.MacroFinderStateMachine;
using Xunit;

namespace FenmeBex.Tests
{
    public class EmailRulesTests
    {
        /// <summary>
        /// Uses '%' as both prefix and suffix. The callback turns Name into Bob and returns any
        /// other name unchanged, which is what the unknown-macro assertion relies on.
        /// </summary>
        private static string Expand(string text)
        {
            return new StateMachineMacroFinder(new MacroSettings("%", "%")).FindAndReplace(text, m => m == "Name" ? "Bob" : m);
        }

        [Fact]
        public void AMacroStandsBetweenItsPrefixAndSuffix()
        {
            Assert.Equal("Dear Bob, Bob", Expand("Dear %Name%, %Name%"));
            Assert.Equal("Dear Bob", new StateMachineMacroFinder(new MacroSettings("[[", "]]")).FindAndReplace("Dear [[Name]]", m => "Bob"));
            Assert.Equal("Dear Bob", new RegexMacroFinder().FindAndReplace("Dear %Name%", m => m == "Name" ? "Bob" : m));
        }

        [Fact]
        public void HtmlInsideAMacroIsIgnored()
        {
            // The tags inside the macro are skipped when the name is read, and they do not reach
            // the output either.
            Assert.Equal("<p>Dear Bob</p>", Expand("<p>Dear %Na<b>me</b>%</p>"));
        }

        [Fact]
        public void UnfinishedAndUnknownMacrosStayAsWritten()
        {
            Assert.Equal("100% sure, %Name", Expand("100% sure, %Name"));
            Assert.Equal("%Title% of Bob", Expand("%Title% of %Name%"));
        }

        [Fact]
        public void FindReportsEachMacroName()
        {
            var found = "";
            // The callback returns true for each name, so both names are reported in the order
            // they appear.
            new StateMachineMacroFinder(new MacroSettings("%", "%")).Find("%SenderName% wrote to %Name%", m => { found += m + ";"; return true; });
            Assert.Equal("SenderName;Name;", found);
        }

        [Fact]
        public void ReceivingFromAnUnreachablePop3ServerFails()
        {
            // Nothing listens on a free port, so Connect must fail. An empty address already fails
            // in the constructor, before any connection is tried.
            var error = Assert.Throws<Exception>(() => new PopReceiver("127.0.0.1:" + Actions.FreePort(), "{Login:'u',Password:'p'}", 0).Connect());
            Assert.StartsWith("Cannot connect to the POP3 server.", error.Message);
            Assert.Equal("Cannot receive e-mail. Incorrect POP3 server address.", Assert.Throws<Exception>(() => new PopReceiver("", null, 0)).Message);
        }
    }
}
