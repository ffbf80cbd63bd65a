/*
 * Represents a leaf node holding one scalar. Value keeps the .NET form (a string, a double, a bool
 * or null) and RawJson the JSON text that ToString returns, so parsed text is written back as it
 * was read. The IConvertible members all forward to Value, which lets Convert.ToInt32 on a number
 * node return its double as an int. A null Value makes that cast throw. The editing members throw
 * NotSupportedException because a leaf has no members.
 */
using System;

namespace Belvetra.LinqJsonStar
{
    class JsonValue : JsonElement, IConvertible
    {
        internal object Value;
        internal string RawJson;
        public override object ToObject()
        {
            return Value;
        }
        public override string ToString()
        {
            return RawJson;
        }
        /// <summary>
        /// Reports Object whatever Value holds; only the conversion methods look at Value itself.
        /// </summary>
        TypeCode IConvertible.GetTypeCode()
        {
            return TypeCode.Object;
        }
        bool IConvertible.ToBoolean(IFormatProvider provider)
        {
            // Conversions follow Value's own rules, so a string node holding "true" converts to
            // true, while a double Value converts through the numeric rules instead.
            return ((IConvertible)Value).ToBoolean(provider);
        }
        byte IConvertible.ToByte(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToByte(provider);
        }
        char IConvertible.ToChar(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToChar(provider);
        }
        DateTime IConvertible.ToDateTime(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToDateTime(provider);
        }
        decimal IConvertible.ToDecimal(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToDecimal(provider);
        }
        double IConvertible.ToDouble(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToDouble(provider);
        }
        short IConvertible.ToInt16(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToInt16(provider);
        }
        int IConvertible.ToInt32(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToInt32(provider);
        }
        long IConvertible.ToInt64(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToInt64(provider);
        }
        sbyte IConvertible.ToSByte(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToSByte(provider);
        }
        float IConvertible.ToSingle(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToSingle(provider);
        }
        string IConvertible.ToString(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToString(provider);
        }
        object IConvertible.ToType(Type conversionType, IFormatProvider provider)
        {
            // Forwards to Value, so a double Value asked for int rounds through the double's own
            // conversion.
            return ((IConvertible)Value).ToType(conversionType, provider);
        }
        ushort IConvertible.ToUInt16(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToUInt16(provider);
        }
        uint IConvertible.ToUInt32(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToUInt32(provider);
        }
        ulong IConvertible.ToUInt64(IFormatProvider provider)
        {
            return ((IConvertible)Value).ToUInt64(provider);
        }
        public override void SetValue(int index, object value)
        {
            // A leaf has no indexed or named members to set or remove, so each editing member
            // throws.
            throw new NotSupportedException();
        }
        public override void SetValue(string name, object value)
        {
            throw new NotSupportedException();
        }
        public override void Remove(int index)
        {
            throw new NotSupportedException();
        }
        public override void Remove(string name)
        {
            throw new NotSupportedException();
        }
    }
}
