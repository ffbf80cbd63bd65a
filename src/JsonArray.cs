/*
 * Represents a JSON array node whose items live in the inherited element list, each named by its
 * index as text. SetValue converts any value through JsonElement.FromObject before storing it, and
 * ToString joins the items' own JSON text with commas inside brackets.
 */
using System;
using System.Linq;

namespace Belvetra.LinqJsonStar
{
    class JsonArray : JsonElement
    {
        public JsonArray()
        {
            this.ElementType = JsonElementTypes.Array;
        }
        #region override
        public override object ToObject()
        {
            return this.EnumerableObj.Select(j => j.ToObject()).ToArray();
        }
        public override string ToString()
        {
            return "[" + string.Join(",", this.EnumerableObj.Select(j => j.ToString())) + "]";
        }
        public override void SetValue(int index, object value)
        {
            // An index of -1 appends and any other index replaces in place, throwing
            // ArgumentOutOfRangeException past the end; for example, SetValue(-1, 3) on [1,2]
            // gives [1,2,3].
            if (index == -1) this.EnumerableObj.Add(JsonElement.FromObject(value));
            else this.EnumerableObj[index] = JsonElement.FromObject(value);
        }
        public override void SetValue(string name, object value)
        {
            // A null or empty name appends; any other name must parse as an int, so "x" throws
            // FormatException.
            if (string.IsNullOrEmpty(name)) this.EnumerableObj.Add(JsonElement.FromObject(value));
            else this.EnumerableObj[int.Parse(name)] = JsonElement.FromObject(value);
        }
        public override void Remove(int index)
        {
            this.EnumerableObj.RemoveAt(index);
            // Elements that shift down are named by their new index, as Parse names them.
            for (int i = index; i < this.EnumerableObj.Count; i++) this.EnumerableObj[i].Name = i.ToString();
        }
        public override void Remove(string name)
        {
            this.Remove(int.Parse(name));
        }
        #endregion
    }
}
