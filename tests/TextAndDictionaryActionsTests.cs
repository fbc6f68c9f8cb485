/*
 * Runs named workflow actions end to end. Each test passes an action class name and a JSON object
 * of input fields to Actions.Ok or Actions.Run. It then reads one named output, or the success and
 * error fields, from the returned object. Theories keep each case to one data row and send it
 * through AssertOutput. The facts cover what one row cannot show: repeated random draws,
 * calendar-relative constants, and both answers for a dictionary name that already exists.
 */
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FenmeBex.Tests
{
    public class TextAndDictionaryActionsTests
    {
        /// <summary>
        /// Compares the output as compact JSON text, so string outputs are expected with their
        /// quotes, numbers bare and dictionaries as objects in key order. The field strings use
        /// single quotes and unquoted names, which JObject.Parse accepts.
        /// </summary>
        private static async Task AssertOutput(string className, string fields, string output, string expected)
        {
            var result = await Actions.Ok(className, JObject.Parse(fields));
            Assert.Equal(expected, result[output].ToString(Formatting.None));
        }

        /// <summary>
        /// Worked rows: 3 characters from zero-based index 1 of 'abcdef' give 'bcd'. 15 March 2024
        /// gives 75, which is 31 + 29 + 15 in a leap year. 1 to 15 January, 14 days apart, gives 2.
        /// 15 March 2024 is a Friday, so two hours after 16:00 falls on Monday at 09:00, while
        /// working time on Saturday the 16th is 0. The doubled backslashes become one in the JSON
        /// text, so the action receives \d+.
        /// </summary>
        [Theory]
        [InlineData("CaptureAllText", "{InputText:'a1b22',Pattern:'\\\\d+'}", "Output", "{\"0\":\"1\",\"1\":\"22\"}")]
        [InlineData("ChangeStringCase", "{InputText:'hello world ii',CaseType:2}", "OutputText", "\"Hello World II\"")]
        [InlineData("ChangeStringCase", "{InputText:'HELLO WORLD II',CaseType:2}", "OutputText", "\"Hello World II\"")]
        [InlineData("ConvertToBase64", "{InputText:'hi',SelectedEncodingType:0}", "OutputText", "\"aGk=\"")]
        [InlineData("ConvertFromBase64", "{InputText:'aGk=',SelectedEncodingType:0}", "OutputText", "\"hi\"")]
        [InlineData("ConvertHtmlToText", "{InputHtml:'<p>Hello <b>world</b></p>'}", "OutputText", "\"Hello world\\n\"")]
        [InlineData("ConvertNumberToText", "{InputNumber:21,Language:3}", "OutputText", "\"двадцать один\"")]
        [InlineData("EncodeWebText", "{InputText:'a b&c',SelectedEncoderType:0}", "OutputText", "\"a+b%26c\"")]
        [InlineData("DecodeWebText", "{InputText:'a+b%26c',SelectedDecoderType:0}", "OutputText", "\"a b&c\"")]
        [InlineData("EvaluateMathExpression", "{MathExpression:'2+3*4'}", "Variable", "\"14\"")]
        [InlineData("ExtractSubstring", "{InputText:'abcdef',StartIndex:1,Length:3}", "OutputText", "\"bcd\"")]
        [InlineData("GetRandomNumber", "{RangeMin:5,RangeMax:5}", "OutputVariable", "5")]
        [InlineData("GetRandomString", "{Characters:'x',Length:3}", "OutputVariable", "\"xxx\"")]
        [InlineData("GetStringLength", "{Input:'abc'}", "Output", "3")]
        [InlineData("ReplaceText", "{InputText:'a1B2',Pattern:'b\\\\d',ReplacementText:'#'}", "OutputText", "\"a1#\"")]
        [InlineData("SplitText", "{InputText:'a,b;c',RawDelimiters:',;',DelimiterType:1}", "Output", "{\"0\":\"a\",\"1\":\"b\",\"2\":\"c\"}")]
        [InlineData("TrimText", "{InputText:'  ab  ',TrimType:0}", "OutputText", "\"ab\"")]
        [InlineData("GetDateProperty", "{InputDate:'2024-03-15T10:20:30',SelectedDateProperty:2}", "OutputProperty", "75")]
        [InlineData("GetIntervalBetweenDates", "{DateFrom:'2024-01-01',DateTo:'2024-01-15',Unit:3}", "OutputInterval", "2")]
        [InlineData("ConvertsFromDateToText", "{InputDate:'2024-03-15T13:45:00',DateFormat:'User Date and Time Format'}", "OutputText", "\"3/15/2024 1:45  PM\"")]
        [InlineData("EvaluateDueDate", "{From:'2024-03-15T16:00:00',Hours:2,Minutes:0}", "DueDate", "\"2024-03-18T09:00:00\"")]
        [InlineData("GetWorkingTimeBetweenDates", "{DateFrom:'2024-03-15T09:00:00',DateTo:'2024-03-18T10:00:00',Unit:1}", "OutputInterval", "10")]
        [InlineData("GetWorkingTimeBetweenDates", "{DateFrom:'2024-03-16T09:00:00',DateTo:'2024-03-16T12:00:00',Unit:0}", "OutputInterval", "0")]
        public Task TextActions(string className, string fields, string output, string expected)
        {
            return AssertOutput(className, fields, output, expected);
        }

        /// <summary>
        /// Duplicate removal keeps the first name for each repeated value, so b is dropped. Type 1
        /// turns the text '2' into the number 2. The second QueryXml row binds prefix p to two
        /// different namespaces, and the expected value is the outer element's text.
        /// </summary>
        [Theory]
        [InlineData("AddDictionaryItem", "{InputDictionary:{a:'1'},ItemName:'b',Item:'2',Type:1,ItemNameExists:0}", "OutputDictionary", "{\"a\":\"1\",\"b\":2}")]
        [InlineData("RemoveDictionaryItem", "{InputDictionary:{a:'1',b:'2'},Item:'a',Type:0,NameOrValue:0}", "OutputDictionary", "{\"b\":\"2\"}")]
        [InlineData("RemoveDuplicatesFromDictionary", "{InputDictionary:{a:'1',b:'1',c:'2'}}", "OutputDictionary", "{\"a\":\"1\",\"c\":\"2\"}")]
        [InlineData("ConvertJsonToXml", "{Json:'{\"root\":{\"x\":\"1\"}}'}", "OutputValue", "\"<root><x>1</x></root>\"")]
        [InlineData("QueryXml", "{Xml:'<r><x>1</x><x>2</x></r>',Query:'/r/x[2]',OutputFormat:0}", "OutputValue", "\"2\"")]
        [InlineData("QueryXml", "{Xml:'<r xmlns:p=\"urn:a\"><p:x>1</p:x><s xmlns:p=\"urn:b\"><p:x>2</p:x></s></r>',Query:'//p:x',OutputFormat:0}", "OutputValue", "\"1\"")]
        [InlineData("TransformXml", "{Xml:'<r><x>1</x></r>',Query:'<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:output method=\"text\"/><xsl:template match=\"/\">v=<xsl:value-of select=\"/r/x\"/></xsl:template></xsl:stylesheet>'}", "OutputValue", "\"v=1\"")]
        [InlineData("UpdateXml", "{Xml:'<r><x>1</x></r>',Query:'/r/x',UpdateType:0,InputValue:'9'}", "OutputValue", "\"<r><x>9</x></r>\"")]
        public Task DictionaryActions(string className, string fields, string output, string expected)
        {
            return AssertOutput(className, fields, output, expected);
        }

        [Theory]
        [InlineData("ConvertsDateFromUTCToLocalTime")]
        [InlineData("ConvertsDateFromLocalTimeToUTC")]
        public async Task DateConversionsFollowTheSitesTimeZone(string className)
        {
            // The stand-in site's time zone is UTC, whatever the server's (e.g. TZ=Asia/Tokyo).
            var result = await Actions.Run(className, JObject.Parse("{InputDate:'2024-03-15T09:00:00'}"));
            // Both directions must give back the same wall-clock time, 09:00, with no shift.
            Assert.Equal(new System.DateTime(2024, 3, 15, 9, 0, 0), (System.DateTime)result["OutputDate"]);
        }

        [Fact]
        public async Task DateConstantsFollowTheSiteCalendar()
        {
            // Reads OutputDate from SetDateConstant for one DateChoose value.
            async Task<System.DateTime> Constant(int kind) => (System.DateTime)(await Actions.Run("SetDateConstant", new { DateChoose = kind }))["OutputDate"];
            var today = System.DateTime.UtcNow.Date;
            // Choice 2 must equal the current UTC date.
            Assert.Equal(today, await Constant(2));
            var week = await Constant(5);
            // Choice 5 must be the Sunday that starts the current week, which is today itself when
            // today is a Sunday.
            Assert.True(week.DayOfWeek == System.DayOfWeek.Sunday && week <= today && today < week.AddDays(7));
            // Choice 20 is the last day of the previous month: on 15 March 2024 it would be 29
            // February 2024.
            Assert.Equal(new System.DateTime(today.Year, today.Month, 1).AddDays(-1), await Constant(20));
        }

        [Fact]
        public async Task GetRandomNumberCanGiveTheMaximum()
        {
            var seen = new System.Collections.Generic.HashSet<int>();
            // Forty draws from 1 to 2 that hit both values show that RangeMax is inclusive. If
            // draws are uniform, the chance of missing one value is 2 in 2^40.
            for (var i = 0; i < 40; i++)
                seen.Add((int)(await Actions.Ok("GetRandomNumber", new { RangeMin = 1, RangeMax = 2 }))["OutputVariable"]);
            Assert.Equal(new[] { 1, 2 }, seen.OrderBy(n => n));
        }

        [Fact]
        public async Task AddDictionaryItemKeepsOrReplacesAnExistingName()
        {
            // ItemNameExists 0 refuses a name that already exists, so the result carries Succeded
            // false and this error message instead of a dictionary.
            var refused = await Actions.Run("AddDictionaryItem", JObject.Parse("{InputDictionary:{a:'1'},ItemName:'a',Item:'2',Type:3,ItemNameExists:0}"));
            Assert.False((bool)refused["Succeded"]);
            Assert.Equal("An item with the name 'a' already exists in the dictionary.", (string)refused["Error"]);

            // ItemNameExists 1 overwrites 'a', and the stored value reads back as the same JSON
            // text that was given.
            var replaced = await Actions.Run("AddDictionaryItem", JObject.Parse("{InputDictionary:{a:'1'},ItemName:'a',Item:'{\"x\":1}',Type:5,ItemNameExists:1}"));
            Assert.Equal("{\"x\":1}", (string)replaced["OutputDictionary"]["a"]);
        }
    }
}
