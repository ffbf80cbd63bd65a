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
            // An index of -1 appends; any other out-of-range index throws from the list.
            if (index == -1) this.EnumerableObj.Add(JsonElement.FromObject(value));
            else this.EnumerableObj[index] = JsonElement.FromObject(value);
        }
        public override void SetValue(string name, object value)
        {
            if (string.IsNullOrEmpty(name)) this.EnumerableObj.Add(JsonElement.FromObject(value));
            else this.EnumerableObj[int.Parse(name)] = JsonElement.FromObject(value);
        }
        public override void Remove(int index)
        {
            this.EnumerableObj.RemoveAt(index);
        }
        public override void Remove(string name)
        {
            // Removing shifts later elements down while their Name keeps the old index.
            this.EnumerableObj.RemoveAt(int.Parse(name));
        }
        #endregion
    }
}
