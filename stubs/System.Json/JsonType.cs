// Stand-in for Silverlight's System.Json.JsonType (the library is not to be had): the kinds of value.
namespace System.Json
{
    public enum JsonType
    {
        String,
        Number,
        Object,
        Array,
        Boolean
    }
}
