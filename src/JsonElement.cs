/*
 * Parses JSON text into a tree of JsonValue, JsonObject and JsonArray nodes, and builds the same
 * kind of tree from .NET objects. Parse wraps the reader in HasPositionTextReader and calls the
 * recursive ParsePart, which reads one value per call straight from the characters with no
 * separate tokenizer and recurses for each member and item. A format error is rethrown with the
 * line and column reached. FromObject maps scalars by type code, string-keyed pairs to objects,
 * other sequences to arrays, and remaining objects to their public properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Belvetra.LinqJsonStar.Properties;

namespace Belvetra.LinqJsonStar
{
    /// <summary>
    /// Base node of the tree; every node keeps its children in EnumerableObj, so enumerating a
    /// value node yields nothing while objects and arrays yield their members in order.
    /// </summary>
    public abstract class JsonElement : IEnumerable<JsonElement>
    {
        /// <summary>
        /// Parse sets this to the member key for object members and to the index text for array
        /// items; FromObject sets it to the key or property name.
        /// </summary>
        public string Name { get; protected internal set; }
        public JsonElementTypes ElementType { get; protected internal set; }
        public JsonElement()
        {
            EnumerableObj = new List<JsonElement>();
        }
        public abstract object ToObject();
        public override string ToString()
        {
            return base.ToString();//Console.WriteLine(foo) that the foo isn't JsonElement should use base.ToString()
        }
        #region IEnumerable
        public abstract void SetValue(int index, object value);
        public abstract void SetValue(string name, object value);
        public abstract void Remove(int index);
        public abstract void Remove(string name);
        /// <summary>
        /// Holds the children; Parse and FromObject leave it empty for JsonValue nodes, and
        /// FromObject replaces the list the constructor created.
        /// </summary>
        protected internal List<JsonElement> EnumerableObj { get; set; }
        public IEnumerator<JsonElement> GetEnumerator()
        {
            return EnumerableObj.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        /// <summary>
        /// Reads exactly one value and leaves the reader just past its last character, so the
        /// caller reads the following separator itself.
        /// </summary>
        private static JsonElement ParsePart(TextReader source)
        {
            // Deep nesting recurses once per level, so this throws
            // InsufficientExecutionStackException instead of letting the stack overflow.
            RuntimeHelpers.EnsureSufficientExecutionStack();
            int code;
            // Skips leading whitespace; end of input here throws ArgumentException, which Parse
            // does not catch, so that error carries no position.
            do
            {
                code = source.Read();
                if (code == -1) throw new ArgumentException(Resources.err_NoContent);
            }
            while (char.IsWhiteSpace((char)code));
            StringBuilder sb;
            string str;
            bool escaped;
            StringBuilder tmp;
            string numStr;
            char[] nullChars;
            string nullStr;
            char[] trueChars;
            string trueStr;
            string boolStr;
            char[] falseChars;
            JsonObject obj;
            int i;
            JsonArray arr;
            JsonElement tmpJson;
            string key;
            JsonElement item;
            switch (code)
            {
                #region case '"'
                case '"':
                    code = source.Read();
                    if (code == '"') return new JsonValue { ElementType = JsonElementTypes.String, Value = "", RawJson = "\"\"" };
                    // The first content character is read before the loop so the escape state can
                    // start from it; for the content \"x, the leading backslash sets escaped, so
                    // the quote after it is kept and x is read too.
                    sb = new StringBuilder(((char)code).ToString());
                    escaped = code == '\\';
                    while (escaped || source.Peek() != '"')
                    {
                        code = source.Read();
                        if (code == -1) throw new FormatException(Resources.err_StrEndPrematurely);
                        sb.Append((char)code);
                        // A backslash escapes the next character only when it is not itself
                        // escaped, so in a\\ the second backslash clears escaped and the quote
                        // that follows ends the string.
                        escaped = !escaped && code == '\\';
                    }
                    source.Read();// "を取る
                    str = sb.ToString();
                    // Regex.Unescape decodes the escape sequences for Value, while RawJson keeps
                    // the text as written.
                    return new JsonValue { ElementType = JsonElementTypes.String, Value = Regex.Unescape(str), RawJson = "\"" + str + "\"" };
                #endregion
                #region case '-' or Number
                case '-':
                case '0':
                case '1':
                case '2':
                case '3':
                case '4':
                case '5':
                case '6':
                case '7':
                case '8':
                case '9':
                    tmp = new StringBuilder(((char)code).ToString());
                    // Collects any run of sign, digit, dot and exponent characters and leaves
                    // validation to double.Parse; -12.5e3 gives -12500, while 1-2 makes
                    // double.Parse throw a FormatException that Parse reports with a position.
                    for (code = source.Peek(); code != -1 && "+-0123456789.eE".Contains((char)code); code = source.Peek())
                    {
                        tmp.Append((char)source.Read());
                    }
                    numStr = tmp.ToString();
                    // RawJson keeps the digits as written, so 1.0 prints as 1.0 even though Value
                    // is 1.
                    return new JsonValue { ElementType = JsonElementTypes.Number, Value = double.Parse(numStr, CultureInfo.InvariantCulture), RawJson = numStr };
                #endregion
                #region case 'n'
                case 'n':
                    nullChars = new char[4];
                    nullChars[0] = (char)code;
                    // Reads the other three letters; on short input the unread slots stay '\0', so
                    // the comparison fails and FormatException follows.
                    source.Read(nullChars, 1, 3);
                    nullStr = new string(nullChars);
                    if (nullStr != "null") throw new FormatException(Resources.err_NotJson);
                    return new JsonValue { ElementType = JsonElementTypes.Null, Value = null, RawJson = nullStr };
                #endregion
                #region case 't'
                case 't':
                    trueChars = new char[4];
                    trueChars[0] = (char)code;
                    source.Read(trueChars, 1, 3);
                    trueStr = new string(trueChars);
                    if (trueStr != "true") throw new FormatException(Resources.err_NotJson);
                    return new JsonValue { ElementType = JsonElementTypes.Boolean, Value = true, RawJson = trueStr };
                #endregion
                #region case 'f'
                case 'f':
                    falseChars = new char[5];
                    falseChars[0] = (char)code;
                    // Here four letters follow the first, for the five-letter word false.
                    source.Read(falseChars, 1, 4);
                    boolStr = new string(falseChars);
                    if (boolStr != "false") throw new FormatException(Resources.err_NotJson);
                    return new JsonValue { ElementType = JsonElementTypes.Boolean, Value = false, RawJson = boolStr };
                #endregion
                #region case '{'
                case '{':
                    obj = new JsonObject();
                    // An empty object "{}" returns here, before the loop parses a key.
                    while (char.IsWhiteSpace((char)source.Peek())) source.Read();
                    if (source.Peek() == '}')
                    {
                        source.Read();
                        return obj;
                    }
                    do
                    {
                        // The key is parsed as any value; a key that is not a string is rejected.
                        key = ParsePart(source).ToObject() as string ?? throw new FormatException(Resources.err_NotJson);
                        do
                        {
                            // End of input reads as -1, which is not whitespace, so it ends this
                            // loop and then fails the colon check.
                            code = source.Read();
                        }
                        while (char.IsWhiteSpace((char)code));
                        if (code != ':') throw new FormatException(Resources.err_NotJson);
                        tmpJson = ParsePart(source);
                        tmpJson.Name = key;
                        // A duplicate key is added again, so both members are kept in text order.
                        obj.EnumerableObj.Add(tmpJson);
                        do
                        {
                            // The next non-space character decides the loop: a comma parses
                            // another member and anything else goes to the brace check, while a
                            // trailing comma as in {"a":1,} makes the next key parse hit '}' and
                            // the default case.
                            code = source.Read();
                        }
                        while (char.IsWhiteSpace((char)code));
                    }
                    while (code == ',');
                    if (code == '}') return obj;
                    else
                    {
                        Console.WriteLine((char)code);
                        throw new FormatException(Resources.err_NotJson);
                    }
                #endregion
                #region case '['
                case '[':
                    // Counts items so they are named "0", "1" and so on, the same naming
                    // JsonArray.Remove restores after a removal.
                    i = 0;
                    arr = new JsonArray();
                    // Likewise an empty array "[]" returns before an element is parsed.
                    while (char.IsWhiteSpace((char)source.Peek())) source.Read();
                    if (source.Peek() == ']')
                    {
                        source.Read();
                        return arr;
                    }
                    do
                    {
                        item = ParsePart(source);
                        item.Name = (i++).ToString();
                        arr.EnumerableObj.Add(item);
                        do
                        {
                            code = source.Read();
                        }
                        while (char.IsWhiteSpace((char)code));
                    }
                    while (code == ',');
                    if (code == ']') return arr;
                    else throw new FormatException(Resources.err_NotJson);
                #endregion
                // Any other first character, including a closing bracket where a value is
                // expected, is rejected.
                default:
                    throw new FormatException(Resources.err_NotJson);
            }
        }
        public static JsonElement Parse(TextReader source)
        {
            var tr = new HasPositionTextReader(source);
            JsonElement val;
            try
            {
                val = ParsePart(tr);
            }
            catch (FormatException ex)
            {
                // The line and column are wherever the reader stopped when the error surfaced,
                // which is past the last character read.
                throw new FormatException(String.Format(Resources.err_NotifyPos,
                   tr.LineNumber, tr.ColumnNumber), ex);
            }
            // Only whitespace may follow the single value; for "1 2" the 1 parses, then the 2
            // remains and this throws without a position.
            if (!string.IsNullOrWhiteSpace(tr.ReadToEnd())) throw new FormatException(Resources.err_ContainsTwoOrMoreObjects);
            return val;
        }
        public static JsonElement Parse(string source)
        {
            // The StringReader is disposed after parsing whether or not Parse throws.
            using (var sr = new StringReader(source))
            {
                return Parse(sr);
            }
        }
        /// <summary>
        /// object -&gt; JsonElement に変換します。
        /// value-&gt;JsonValue
        /// enumerable-&gt;
        ///  (KeyValuePair&lt;string,object&gt;)-&gt;JsonElement.Name = key, JsonElement = value
        ///  others-&gt;JsonArray
        /// others-&gt;JsonObject
        /// null-&gt;JsonValue
        /// </summary>
        /// <param name="source">変換するオブジェクト</param>
        /// <returns>JsonElement</returns>
        public static JsonElement FromObject(object source)
        {
            // An object graph that refers back to itself recurses here, so this throws
            // InsufficientExecutionStackException instead of overflowing the stack.
            RuntimeHelpers.EnsureSufficientExecutionStack();
            // A null source maps to TypeCode.Empty, and DBNull maps to a JSON null the same way.
            switch (source == null ? TypeCode.Empty : Type.GetTypeCode(source.GetType()))
            {
                #region Value
                case TypeCode.Char:
                case TypeCode.DateTime:
                case TypeCode.String:
                    // A DateTime becomes text through its ToString, which uses the current
                    // culture; RawJson is the escaped, quoted form, while Value keeps the plain
                    // text.
                    return new JsonValue { ElementType = JsonElementTypes.String, Value = source.ToString(), RawJson = "\"" + source.ToString().JsonEscape() + "\"" };
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    // Numbers go through their invariant string form, so a decimal or UInt64 beyond
                    // double precision loses digits.
                    var numText = Convert.ToString(source, CultureInfo.InvariantCulture);
                    // For example, 1.5m gives RawJson 1.5 and a double Value of 1.5.
                    return new JsonValue { ElementType = JsonElementTypes.Number, Value = double.Parse(numText, CultureInfo.InvariantCulture), RawJson = numText };
                case TypeCode.Boolean:
                    // Value keeps the boxed bool, and lowering its text gives true or false.
                    return new JsonValue { ElementType = JsonElementTypes.Boolean, Value = source, RawJson = source.ToString().ToLower() };
                case TypeCode.Empty:
                case TypeCode.DBNull:
                    return new JsonValue { ElementType = JsonElementTypes.Null, Value = null, RawJson = "null" };
                #endregion
                default:
                    #region Enumerable
                    // Dictionary<string, object> matches here, but a Dictionary<string, int> does
                    // not and falls to the array case, where each pair becomes an object with Key
                    // and Value members.
                    if (source is IEnumerable<KeyValuePair<string, object>>)
                    {
                        return new JsonObject
                        {
                            EnumerableObj = ((IEnumerable<KeyValuePair<string, object>>)source).Select(kvp =>
                            {
                                var tmpJson = FromObject(kvp.Value);
                                tmpJson.Name = kvp.Key;
                                return tmpJson;
                            }).ToList()
                        };
                    }
                    // This is reached only after the type-code cases, so a string is never split
                    // into an array of characters.
                    if (source is IEnumerable)
                    {
                        return new JsonArray
                        {
                            EnumerableObj = ((IEnumerable)source).Cast<object>().Select(FromObject).ToList()
                        };
                    }
                    #endregion
                    #region Object to JSON
                    // Other objects become objects of their public instance properties that are
                    // readable and take no index, each named after its property.
                    var jobj = new JsonObject();
                    jobj.EnumerableObj = source.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public)
                        .Where(pi => pi.CanRead && !pi.GetIndexParameters().Any()).Select(pi =>
                        {
                            var tmpJson = FromObject(pi.GetValue(source, null));
                            tmpJson.Name = pi.Name;
                            return tmpJson;
                        }).ToList();
                    return jobj;
                    #endregion
            }
        }
        /// <summary>
        /// 空のJsonObjectの作成
        /// </summary>
        /// <returns>空のJsonObject</returns>
        public static JsonElement EmptyObject()
        {
            return new JsonObject();
        }
        /// <summary>
        /// 空のJsonArrayの作成
        /// </summary>
        /// <returns>空のJsonArray</returns>
        public static JsonElement EmptyArray()
        {
            return new JsonArray();
        }
    }
}
