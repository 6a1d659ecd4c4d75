/*
 * Unit tests of library code: DataTextFormat and Utils formatting, Utils.HttpPost against a
 * FormListener, CryptoLibrarySHA34, ErrorCode, ServiceResultUtils conversions of tables and
 * results to XML and JSON, LogWriter, WMTypes and WMErrors. The constructor sets the invariant
 * culture on the test thread so that separators and date order in the expected strings do not
 * depend on the machine. Spec builds the FormatSpec XML that DataTextFormat reads, and Rates
 * builds the two-row keyed table the table tests share.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Lansaren.Common;
using Lansaren.Common.Cryptography;
using Lansaren.WorldModeler;
using Lansaren.WorldModeler.Services;
using Lansaren.WorldModeler.Services.Client;
using Lansaren.WorldModeler.Services.Client.SOAP;
using Lansaren.WorldModeler.Web.Lib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Lansaren.Tests
{
    /// <summary>
    /// The library calls of 004, 005, 006 and the site's Lib.
    /// </summary>
    public class LibraryTests
    {
        public LibraryTests()
        {
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        private static string Spec(string type, string extra = "")
        {
            return "<FormatSpec><FormatType>" + type + "</FormatType>" + extra + "</FormatSpec>";
        }

        [Fact]
        public void FormatValueFormatsEachTypeWithSeparators()
        {
            string places = "<FormatDecimalPlaces>2</FormatDecimalPlaces>";
            // The default spec drops trailing zeros and keeps small fractions in full, but rounds
            // large numbers to two places with grouping: 1234.5678 becomes 1,234.57.
            Assert.Equal("3", DataTextFormat.FormatValue(DataTextFormat.DefaultXML, 3.0));
            Assert.Equal("0.01234", DataTextFormat.FormatValue(DataTextFormat.DefaultXML, 0.01234));
            Assert.Equal("1,234.57", DataTextFormat.FormatValue(DataTextFormat.DefaultXML, 1234.5678));
            // NG with precision 3 turns 1234.5 into 1.23E+03, while NS with two places gives a
            // three-digit exponent, 1.23E+003.
            Assert.Equal("1.23E+03", DataTextFormat.FormatValue(Spec("NG", "<FormatPrecision>3</FormatPrecision>"), 1234.5));
            Assert.Equal("1,234,567.89", DataTextFormat.FormatValue(Spec("NF", places), 1234567.891));
            Assert.Equal("1234567.89", DataTextFormat.FormatValue(Spec("NF", places + "<FormatShowSeparator>N</FormatShowSeparator>"), 1234567.891));
            Assert.Equal("1.23E+003", DataTextFormat.FormatValue(Spec("NS", places), 1234.5));
            // The percent result is compared with .NET's own P2 output for the current culture
            // instead of a fixed string.
            Assert.Equal(string.Format("{0:P2}", 0.256), DataTextFormat.FormatValue(Spec("NP", places), 0.256));
            Assert.Equal("text", DataTextFormat.FormatValue(Spec("NF", places), "text"));
            DateTime when = new DateTime(2024, 3, 5, 14, 30, 0);
            Assert.Equal(when.ToString(), DataTextFormat.FormatValue(Spec("DG"), when));
            // DD accepts a date string as well as a DateTime and writes month/day/year with zero
            // padding under the invariant culture.
            Assert.Equal("03/05/2024", DataTextFormat.FormatValue(Spec("DD"), "2024-03-05 14:30"));
            Assert.Equal("14:30", DataTextFormat.FormatValue(Spec("DT"), when));
            Assert.Equal("abc", DataTextFormat.FormatValue(Spec("XT"), "abc"));
            Assert.Equal("abc", DataTextFormat.FormatValue(Spec("XC"), "abc"));
            // The third argument is the text written for a null value.
            Assert.Equal("-", DataTextFormat.FormatValue(Spec("XT"), null, "-"));
            Assert.Throws<FormatException>(() => DataTextFormat.FormatValue(Spec("ZZ"), 1));
            Assert.Equal("$", DataTextFormat.FormatPrefix(Spec("NF", "<FormatPrefix>$</FormatPrefix>")));
            Assert.Equal("", DataTextFormat.FormatSuffix(Spec("NF")));
        }

        [Fact]
        public void UtilsFormatsNumbersAndDatesAndFindsAssemblies()
        {
            // Separators go into the integer part only, keeping the sign and the fraction; text
            // that is not a number comes back unchanged.
            Assert.Equal("-1,234,567.5", Utils.FormatNumberSeparators("-1234567.5"));
            Assert.Equal("12a4", Utils.FormatNumberSeparators("12a4"));
            // DateString writes day, month and year without leading zeros, joined by the given
            // separator.
            Assert.Equal("5-3-2024", Utils.DateString(new DateTime(2024, 3, 5), "-"));
            Assert.Equal("Newtonsoft.Json", Utils.FindAssemblyFromDLL("Newtonsoft.Json.dll", null).GetName().Name);
            Assert.Null(Utils.FindAssemblyFromDLL("No.Such.dll", "nowhere"));
        }

        [Fact]
        public void HttpPostSendsTheFormAndDecodesTheReply()
        {
            // The listener answers "a &amp; " plus the posted b, so the expected "a & 2" shows
            // that HttpPost decodes HTML entities in the reply.
            using (FormListener listener = new FormListener((path, form) => "a &amp; " + form["b"]))
            {
                Assert.Equal("a & 2", Utils.HttpPost(listener.Url + "echo", "b=2"));
                Assert.Equal("/svc/echo", listener.Requests[0].Key);
                // More posts to the same host than it keeps connections for.
                for (int i = 3; i < 6; i++)
                    Assert.Equal("a & " + i, Utils.HttpPost(listener.Url + "echo", "b=" + i));
            }
        }

        [Fact]
        public void CryptoRoundTripsAndNeedsAKey()
        {
            CryptoLibrarySHA34 crypto = new CryptoLibrarySHA34();
            // Encrypts with a key passed in the call; a separate instance built with the same key
            // must decrypt it, so the key alone is enough to read the text.
            string secret = crypto.Encrypt("plain text", "key-1");
            Assert.NotEqual("plain text", secret);
            Assert.Equal("plain text", new CryptoLibrarySHA34("key-1").Decrypt(secret));
            // This instance encrypts without a key argument here because it keeps the key from its
            // earlier Encrypt call; non-ASCII text must survive the round trip.
            Assert.Equal("Grüße, Ζεύς €", crypto.Decrypt(crypto.Encrypt("Grüße, Ζεύς €")));
            // A new instance without any key refuses both to encrypt (CL0001) and to decrypt
            // (CL0002).
            Assert.Equal("ERR: CL0001", Assert.Throws<InvalidOperationException>(() => new CryptoLibrarySHA34().Encrypt("x")).Message);
            Assert.Equal("ERR: CL0002", Assert.Throws<InvalidOperationException>(() => new CryptoLibrarySHA34().Decrypt(secret)).Message);
        }

        [Fact]
        public void ErrorCodesGiveMessagesAndTravelInExceptions()
        {
            Assert.Equal("No client session", ErrorCode.GetErrorMessage("WM000086"));
            Assert.Equal("Success", ErrorCode.GetErrorMessage(ErrorCode.Success));
            Assert.Equal("No error message found for specified code value: \"WM000100\"", ErrorCode.GetErrorMessage("WM000100"));
            // The argument fills the message template, and GetCodeFromException then reads the
            // code back from the thrown exception; an exception without a code gives null.
            Exception ex = Assert.ThrowsAny<Exception>(() => ErrorCode.ThrowException("WM000068", new object[] { 3 }));
            Assert.Equal("ERROR: (Error Code WM000068) 'MODEL' table in Model.Restore() has 3 rows. Table must contain exactly 1 row. Unable to restore model.", ex.Message);
            Assert.Equal("WM000068", ErrorCode.GetCodeFromException(ex));
            Assert.Null(ErrorCode.GetCodeFromException(new Exception()));
        }

        private static DataTable Rates()
        {
            DataTable table = new DataTable("Rates");
            table.Columns.Add("ID");
            table.Columns.Add("Rate", typeof(double));
            table.Rows.Add("a1", 0.25);
            table.Rows.Add("b2", 1234.5);
            // The primary key on ID lets the round trip be checked with Rows.Find.
            table.PrimaryKey = new[] { table.Columns["ID"] };
            return table;
        }

        [Fact]
        public void TablesTravelAsXMLAndJSON()
        {
            DataTable back = ServiceResultUtils.ReadTableValue(new ServiceResult { Value = ServiceResultUtils.TableToXML(Rates()) });
            Assert.Equal("Rates", back.TableName);
            Assert.Equal("ID", back.PrimaryKey.Single().ColumnName);
            Assert.Equal("1234.5", back.Rows.Find("b2")["Rate"].ToString());
            // Clone copies the schema without rows, so the XML of an empty table must still carry
            // the column types and the key.
            DataTable empty = ServiceResultUtils.XMLToDataTable(ServiceResultUtils.TableToXML(Rates().Clone()));
            Assert.Equal("Rates", empty.TableName);
            Assert.Equal(typeof(double), empty.Columns["Rate"].DataType);
            Assert.Equal("ID", empty.PrimaryKey.Single().ColumnName);

            // In the JSON form, key marks the primary key columns in order and type names a .NET
            // type; a column without a type becomes a string column, as d shows.
            DataTable json = ServiceResultUtils.ReadTableValue(new ServiceResult { Value = "{\"tablename\":\"T\",\"columns\":["
                + "{\"name\":\"a\",\"key\":true,\"type\":\"System.Int32\"},{\"name\":\"b\",\"key\":true},{\"name\":\"c\",\"key\":false,\"type\":\"System.Double\"},{\"name\":\"d\"}],"
                + "\"data\":[{\"a\":1,\"b\":\"x\",\"c\":2.5,\"d\":7}]}" });
            Assert.Equal(new[] { "a", "b" }, json.PrimaryKey.Select(c => c.ColumnName));
            Assert.Equal(typeof(int), json.Columns["a"].DataType);
            Assert.Equal(typeof(double), json.Columns["c"].DataType);
            Assert.Equal(typeof(string), json.Columns["d"].DataType);
            Assert.Equal(2.5, json.Rows[0]["c"]);
            Assert.Null(ServiceResultUtils.ReadTableValue(new ServiceResult()));
        }

        [Fact]
        public void ValueToJSONEscapesNamesAndValues()
        {
            // The value has a quote in the table name and a backslash in the key column name, both
            // escaped inside this C# literal.
            string value = "{\"tablename\":\"Q\\\"t\",\"columns\":[{\"name\":\"k\\\\1\",\"key\":true}],\"data\":[{\"k\\\\1\":\"v\\\"\"}]}";
            // ValueToJSON renames tablename to name, the key column to keyAttribute and data to
            // instances, and must re-escape the quote and the backslash for the output to parse.
            JObject json = JObject.Parse(ServiceResultUtils.ValueToJSON(new ServiceResult { Value = value }));
            Assert.Equal("Q\"t", (string)json["name"]);
            Assert.Equal("k\\1", (string)json["keyAttribute"]);
            Assert.Equal("v\"", (string)json["instances"][0]["k\\1"]);
        }

        [Fact]
        public void WebGridXMLFollowsColumnOrderAndFormats()
        {
            // Without a column list, every column is written in table order, each row's id is its
            // ID value, and values appear as ToString gives them.
            Assert.Equal("<rows><row id=\"a1\"><cell>a1</cell><cell>0.25</cell></row><row id=\"b2\"><cell>b2</cell><cell>1234.5</cell></row></rows>",
                ServiceResultUtils.GetWebGridXML(Rates()));
            // A column list reorders the cells and pairs each with a spec: one decimal place turns
            // 0.25 into 0.3 and 1234.5 into 1,234.5, and an empty spec leaves ID as it is.
            Assert.Equal("<rows><row id=\"a1\"><cell>0.3</cell><cell>a1</cell></row><row id=\"b2\"><cell>1,234.5</cell><cell>b2</cell></row></rows>",
                ServiceResultUtils.GetWebGridXML(Rates(), new[] { "Rate", "ID" }, new[] { Spec("NF", "<FormatDecimalPlaces>1</FormatDecimalPlaces>"), "" }));
            // A column the table lacks gives an empty cell instead of an error.
            Assert.Equal("<rows><row id=\"a1\"><cell></cell></row><row id=\"b2\"><cell></cell></row></rows>", ServiceResultUtils.GetWebGridXML(Rates(), new[] { "None" }));
        }

        [Fact]
        public void ServiceResultXMLIsWellFormedAndJsonPropertiesAreSet()
        {
            // Each field holds characters special to XML or JSON, and loading the output into an
            // XmlDocument shows that they were escaped.
            ServiceResult result = new ServiceResult { Code = "WM0<1>", Message = ErrorCode.GetErrorMessage(null), AuthorizationToken = "a&b", ServiceName = "S\"", UserKey = "<k>", Value = "<v/>" };
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(ServiceResultUtils.ToXMLString(result));
            Assert.Equal("No error message found for specified code value: \"<null>\"", doc.DocumentElement["message"].InnerText);
            Assert.Equal("WM0<1>", doc.DocumentElement["code"].InnerText);
            Assert.Equal("a&b", doc.DocumentElement["authtoken"].InnerText);
            Assert.Equal("<v/>", doc.DocumentElement["value"].InnerText);

            JObject set = JObject.Parse(ServiceResultUtils.SetJsonProperty("{\"a\":1,\"b\":2}", "b", true));
            Assert.True((bool)set["b"]);
            Assert.Equal(1, (int)set["a"]);
        }

        [Fact]
        public void LogWriterHonoursLevelsAndShowTime()
        {
            MemoryStream stream = new MemoryStream();
            // Level 1 lets writes at levels 0 and 1 through and drops level 2.
            LogWriter log = new LogWriter(stream) { Level = 1, ShowTime = false };
            Assert.Same(log, LogWriter.Current);
            log.Write(1, "shown");
            log.Write(2, "hidden");
            // An exception is written with a bracketed prefix and its type name before the
            // message, even with ShowTime off.
            log.Write(0, new InvalidOperationException("broken"));
            log.ShowTime = true;
            log.Write(0, "timed");
            // Output is split on \n and blank entries are dropped, so the count of three shows
            // that the level 2 write was dropped.
            string[] lines = System.Text.Encoding.UTF8.GetString(stream.ToArray()).Split('\n').Where(l => l.Length > 0).ToArray();
            Assert.Equal("shown", lines[0]);
            Assert.StartsWith("[", lines[1]);
            Assert.Contains("InvalidOperationException occurred.  Details: broken", lines[1]);
            Assert.EndsWith(": timed", lines[2]);
            Assert.NotEqual("timed", lines[2]);
            Assert.Equal(3, lines.Length);
            // A newer writer closes this one's stream; this one then writes nothing.
            new LogWriter(new MemoryStream());
            log.Write(0, "after");
            // A LogWriter made without a stream in a new domain takes its level there, and it must
            // report 2.
            Assert.Equal(2, FreshDomain.Run(ReadLogLevel));
        }

        private static void ReadLogLevel()
        {
            // The level goes back through the domain data slot named Result, which FreshDomain
            // reads after the callback.
            AppDomain.CurrentDomain.SetData("Result", new LogWriter().Level);
        }

        [Fact]
        public void ToBoolAndSetJObjPropertyConvertValues()
        {
            Assert.True(WMTypes.ToBool("Yes"));
            // ToBool trims and ignores case, accepting yes/no forms, t, TRUE and numbers; other
            // text throws WM000089 and null throws WM000088.
            Assert.False(WMTypes.ToBool(" no "));
            Assert.True(WMTypes.ToBool("t"));
            Assert.False(WMTypes.ToBool(0));
            Assert.True(WMTypes.ToBool("TRUE"));
            Assert.Equal("WM000089", ErrorCode.GetCodeFromException(Assert.ThrowsAny<Exception>(() => WMTypes.ToBool("maybe"))));
            Assert.Equal("WM000088", ErrorCode.GetCodeFromException(Assert.ThrowsAny<Exception>(() => WMTypes.ToBool(null))));

            JObject row = new JObject(new JProperty("keep", 1));
            // An ObjectRef value is stored with the function-reference marker in front, and the
            // same call with stringEncode true strips it off again.
            WMTypes.SetJObjProperty(row, "fn", "format", "ObjectRef");
            Assert.Equal("<<*_WM_JsonFunctionReference>>format", (string)row["fn"]);
            WMTypes.SetJObjProperty(row, "fn", row["fn"], "objectref", stringEncode: true);
            Assert.Equal("format", (string)row["fn"]);
            // Both boolean and bool are recognized: Y becomes true, and encoding turns true back
            // into Y.
            WMTypes.SetJObjProperty(row, "flag", "Y", "boolean");
            Assert.True((bool)row["flag"]);
            WMTypes.SetJObjProperty(row, "flag", row["flag"], "bool", stringEncode: true);
            Assert.Equal("Y", (string)row["flag"]);
            // An empty value leaves the existing property as it was.
            WMTypes.SetJObjProperty(row, "keep", "");
            Assert.Equal(1, (int)row["keep"]);
        }

        [Fact]
        public void WMErrorsNameTheirArguments()
        {
            Assert.Equal("WMW000005", WMErrors.Code(5));
            Assert.Equal("AJAX message not specified.", WMErrors.Message(14));
            Assert.Equal("Tried to call the method 'Save' when no 'Model' defined.", WMErrors.Exception(6, "Save", "Model").Message);
            JArray all = JArray.Parse(WMErrors.ErrorsToJSON());
            // The JSON list holds 17 errors, and entry 5 keeps its {0} placeholder unfilled.
            Assert.Equal(17, all.Count);
            Assert.Equal("Unknown AJAX action request '{0}'.", (string)all[5]["message"]);
        }
    }
}
