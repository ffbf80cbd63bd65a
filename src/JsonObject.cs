/*
 * Represents a JSON object as an ordered list of named child elements kept in the base class's
 * EnumerableObj. Children are turned into a dictionary, serialized with escaped names, replaced in
 * place by name or appended when the name is new, and removed by position or name.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Belvetra.LinqJsonStar
{
    class JsonObject : JsonElement
    {
        public JsonObject()
            : base()
        {
            ElementType = JsonElementTypes.Object;
        }

        public override object ToObject()
        {
            // If two children share a name, ToDictionary throws on the duplicate key.
            return EnumerableObj.ToDictionary(x => x.Name, x => x.ToObject());
        }

        public override string ToString()
        {
            return "{" + string.Join(",", EnumerableObj.Select(x => "\"" + x.Name.JsonEscape() + "\":" + x.ToString())) + "}";
        }

        public override void SetValue(int index, object value)
        {
            // Object members are addressed by name, so setting by index is rejected.
            throw new NotSupportedException();
        }

        public override void SetValue(string name, object value)
        {
            // Gives the position of the first child with this name, or null when none matches;
            // replacing "b" in {a,b,c} keeps it at index 1.
            var found = EnumerableObj.Select((item, index) => new { item = item, index = index }).Where(x => x.item.Name == name).Select(x => (int?)x.index).FirstOrDefault();
            var element = FromObject(value);
            element.Name = name;
            if (found.HasValue)
            {
                EnumerableObj.RemoveAt(found.Value);
                EnumerableObj.Insert(found.Value, element);
            }
            else
                EnumerableObj.Add(element);
        }

        public override void Remove(int index)
        {
            EnumerableObj.RemoveAt(index);
        }

        public override void Remove(string name)
        {
            // First throws InvalidOperationException when no child has this name.
            EnumerableObj.Remove(EnumerableObj.First(x => x.Name == name));
        }
    }
}
