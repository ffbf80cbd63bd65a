/*
 * xUnit tests for JsonElement: parsing, error reporting, serialization, conversion to and from
 * .NET objects, LINQ over children, and editing. Parsed values keep their original text in
 * ToString, while ToObject decodes them. Two tests run under de-DE through WithCulture to show
 * that numbers are read and written with a '.' decimal point whatever the current culture is.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace Belvetra.LinqJsonStar.Tests
{
    public class JsonElementTests
    {
        /// <summary>
        /// The finally block restores the culture even when an assertion inside the action throws,
        /// so later tests never run under the swapped culture.
        /// </summary>
        private static void WithCulture(string name, Action action)
        {
            var found = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try
            {
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = found;
            }
        }

        #region Parse
        [Fact]
        public void ParseReadsEveryKindOfValue()
        {
            var json = JsonElement.Parse(" {\n \"s\" : \"a\\\"b\\\\c\\/d\\n\\u0041\\t\\b\" , \"n\": -1.5e2, \"a\": [true, false, null] }\r\n");
            var values = (Dictionary<string, object>)json.ToObject();
            Assert.Equal("a\"b\\c/d\nA\t\b", values["s"]);
            // Numbers come back as double, so -1.5e2 becomes -150.0.
            Assert.Equal(-150.0, values["n"]);
            Assert.Equal(new object[] { true, false, null }, values["a"]);
            // Parse also accepts a TextReader, and ToString drops the whitespace between tokens.
            Assert.Equal("[1,{\"b\":\"x\"}]", JsonElement.Parse(new StringReader("[1, {\"b\": \"x\"}]")).ToString());
        }

        [Fact]
        public void ParseReadsEmptyObjectsAndArrays()
        {
            Assert.Empty(JsonElement.Parse("{ }"));
            Assert.Empty(JsonElement.Parse("[]"));
            var json = JsonElement.Parse("{\"a\": [ ], \"b\": {}}");
            Assert.Equal("{\"a\":[],\"b\":{}}", json.ToString());
            // An empty object built in code survives a round trip through ToString and Parse.
            Assert.Equal("{}", JsonElement.Parse(JsonElement.EmptyObject().ToString()).ToString());
        }

        [Fact]
        public void ParseReadsNumbersInvariantly()
        {
            WithCulture("de-DE", () =>
            {
                // A parse that used the current culture would read '.' as the German group
                // separator, so getting 1.5 and 1500.0 shows the parse is invariant.
                Assert.Equal(new object[] { 1.5, 1500.0 }, JsonElement.Parse("[1.5, 1.5e3]").ToObject());
            });
        }
        #endregion

        #region Errors
        [Fact]
        public void MalformedTextGivesLineAndColumn()
        {
            // The message carries the line and column of the failure, and the underlying
            // FormatException is kept as InnerException.
            var ex = Assert.Throws<FormatException>(() => JsonElement.Parse("[1,\n  x]"));
            Assert.Contains("line 2, column 4", ex.Message);
            Assert.IsType<FormatException>(ex.InnerException);
        }

        [Fact]
        public void ErrorPathsOfParse()
        {
            // Empty or whitespace-only input throws ArgumentException rather than FormatException,
            // and this is why the example program catches both.
            Assert.Throws<ArgumentException>(() => JsonElement.Parse(""));
            Assert.Throws<ArgumentException>(() => JsonElement.Parse(" \n "));
            // Trailing content after a complete value is rejected, and so are an unterminated
            // string, a missing comma and a misspelled literal.
            Assert.Throws<FormatException>(() => JsonElement.Parse("{\"a\": 1} [2]"));
            var unterminated = Assert.Throws<FormatException>(() => JsonElement.Parse("[\"abc"));
            Assert.Contains("closing quote", unterminated.InnerException.Message);
            Assert.Throws<FormatException>(() => JsonElement.Parse("[1 2]"));
            Assert.Throws<FormatException>(() => JsonElement.Parse("[nul]"));
        }

        [Fact]
        public void KeyThatIsNotAStringIsFormatError()
        {
            // Object keys must be quoted strings, and a number or null key fails with position
            // information.
            Assert.Contains("line 1", Assert.Throws<FormatException>(() => JsonElement.Parse("{1: 2}")).Message);
            Assert.Throws<FormatException>(() => JsonElement.Parse("{null: 1}"));
        }
        #endregion

        [Fact]
        public void ToStringKeepsValueTextAndEscapesNames()
        {
            var json = JsonElement.Parse("{\"x\": 1.50, \"s\": \"\\u0041\"}");
            Assert.Equal("{\"x\":1.50,\"s\":\"\\u0041\"}", json.ToString());
            json.SetValue("a\"b", true);
            Assert.Equal("{\"x\":1.50,\"s\":\"\\u0041\",\"a\\\"b\":true}", json.ToString());
            // First() yields the first child, and its ToString is just that value's text.
            Assert.Equal("1.50", json.First().ToString());
        }

        [Fact]
        public void ToObjectGivesDotNetObjects()
        {
            // ToObject maps objects to Dictionary<string, object>, arrays to object[] and numbers
            // to double.
            var result = (Dictionary<string, object>)JsonElement.Parse("{\"o\": {\"n\": 2}, \"a\": [\"s\", true, null]}").ToObject();
            Assert.Equal(2.0, ((Dictionary<string, object>)result["o"])["n"]);
            Assert.Equal(new object[] { "s", true, null }, (object[])result["a"]);
        }

        #region FromObject
        private class Node
        {
            public Node Parent { get; set; }
        }

        [Fact]
        public void FromObjectBuildsATree()
        {
            dynamic expando = new ExpandoObject();
            expando.e = 'c';
            var source = new Dictionary<string, object>
            {
                { "n", 3 }, { "s", "q\"" }, { "d", new DateTime(2020, 1, 2) }, { "b", false }, { "z", DBNull.Value },
                { "x", expando }, { "l", new List<object> { 1, null } }, { "p", new { Id = 7, Name = "n" } },
            };
            // FromObject walks dictionaries, ExpandoObject, lists and the properties of an
            // anonymous object. A char becomes a string and DBNull becomes null.
            var json = JsonElement.FromObject(source);
            // A DateTime is stored as its current-culture ToString text, so it is removed before
            // comparing against the fixed expected string.
            Assert.Equal(new DateTime(2020, 1, 2).ToString(), ((Dictionary<string, object>)json.ToObject())["d"]);
            json.Remove("d");
            Assert.Equal("{\"n\":3,\"s\":\"q\\\"\",\"b\":false,\"z\":null,"
                + "\"x\":{\"e\":\"c\"},\"l\":[1,null],\"p\":{\"Id\":7,\"Name\":\"n\"}}", json.ToString());
            Assert.Equal(JsonElementTypes.Null, JsonElement.FromObject(null).ElementType);
            var node = new Node();
            node.Parent = node;
            // A self-referencing object is not treated as a cycle, and the test expects
            // InsufficientExecutionStackException.
            Assert.Throws<InsufficientExecutionStackException>(() => JsonElement.FromObject(node));
        }

        [Fact]
        public void FromObjectWritesNumbersInvariantly()
        {
            WithCulture("de-DE", () =>
            {
                // The int 2 is written as "2" and read back as the double 2.0.
                var json = JsonElement.FromObject(new[] { 1.5, 2 });
                Assert.Equal("[1.5,2]", json.ToString());
                Assert.Equal(new object[] { 1.5, 2.0 }, json.ToObject());
            });
        }
        #endregion

        [Fact]
        public void LinqQueriesChildren()
        {
            var json = JsonElement.Parse("{\"a\": 1, \"b\": \"x\", \"c\": [5, 6]}");
            // Enumerating an object yields its children in order, each with a Name and an
            // ElementType.
            Assert.Equal(new[] { "b" }, json.Where(e => e.ElementType == JsonElementTypes.String).Select(e => e.Name));
            // Array children are named by their index, "0", "1" and so on.
            Assert.Equal(new[] { "0:5", "1:6" }, json.Single(e => e.Name == "c").Select(e => e.Name + ":" + e));
        }

        #region Edit
        [Fact]
        public void EditObjectAndArray()
        {
            var obj = JsonElement.Parse("{\"a\": 1, \"b\": 2}");
            // SetValue replaces an existing key in place or appends a new key at the end, and
            // Remove takes either a name or a position.
            obj.SetValue("a", "x");
            obj.SetValue("c", 3);
            obj.Remove("b");
            Assert.Equal("{\"a\":\"x\",\"c\":3}", obj.ToString());
            obj.Remove(0);
            Assert.Equal("{\"c\":3}", obj.ToString());

            var arr = JsonElement.Parse("[1, 2]");
            // Trace on [1,2]: -1 appends 3, "" appends 4, index 0 becomes 0, "1" becomes 9, and
            // removing position 2 leaves [0,9,4].
            arr.SetValue(-1, 3);
            arr.SetValue("", 4);
            arr.SetValue(0, 0);
            arr.SetValue("1", 9);
            arr.Remove(2);
            Assert.Equal("[0,9,4]", arr.ToString());
        }

        [Fact]
        public void ArrayRemoveRenamesLaterElements()
        {
            var arr = JsonElement.Parse("[10, 20, 30]");
            // Removing "0" renames the later elements to "0" and "1", so "1" then refers to 30 and
            // the result is [20].
            arr.Remove("0");
            Assert.Equal(new[] { "0", "1" }, arr.Select(e => e.Name));
            arr.Remove("1");
            Assert.Equal("[20]", arr.ToString());
        }

        [Fact]
        public void ValueRejectsEveryEdit()
        {
            var value = JsonElement.Parse("1");
            // Plain values reject every edit, and objects reject SetValue with an integer index.
            Assert.Throws<NotSupportedException>(() => value.SetValue(0, 1));
            Assert.Throws<NotSupportedException>(() => value.SetValue("a", 1));
            Assert.Throws<NotSupportedException>(() => value.Remove(0));
            Assert.Throws<NotSupportedException>(() => value.Remove("a"));
            Assert.Throws<NotSupportedException>(() => JsonElement.EmptyObject().SetValue(0, 1));
        }
        #endregion

        [Fact]
        public void EmptyObjectAndArrayAreFilled()
        {
            var obj = JsonElement.EmptyObject();
            var arr = JsonElement.EmptyArray();
            arr.SetValue(-1, "v");
            // SetValue accepts .NET values: an int array becomes a JSON array and null becomes a
            // JSON null.
            obj.SetValue("list", new[] { 1, 2 });
            obj.SetValue("k", null);
            Assert.Equal("{\"list\":[1,2],\"k\":null}", obj.ToString());
            Assert.Equal("[\"v\"]", arr.ToString());
        }

        [Fact]
        public void ConvertReadsValueNodes()
        {
            var json = JsonElement.Parse("[42, \"2.5\", true]").ToList();
            // Convert.ToInt32 on an object requires IConvertible, so value nodes take part in
            // Convert. The string "2.5" converts to double with the given provider.
            Assert.Equal(42, Convert.ToInt32(json[0]));
            Assert.Equal(2.5, Convert.ToDouble(json[1], CultureInfo.InvariantCulture));
            Assert.True(Convert.ToBoolean(json[2]));
            Assert.Equal(42L, Convert.ChangeType(json[0], typeof(long)));
        }
    }
}
