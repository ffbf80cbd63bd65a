/*
 * Lists the six kinds of JSON value an element can hold.
 */
namespace Belvetra.LinqJsonStar
{
    public enum JsonElementTypes
    {
        Object,
        Array,
        String,
        Number,
        Boolean,
        Null
    }
}
