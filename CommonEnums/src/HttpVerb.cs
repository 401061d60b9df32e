/*
 * Four HTTP request methods with implicit values 0 to 3, each labelled by a Description attribute.
 */
using System.ComponentModel;


namespace Common.Enums
{
    public enum HttpVerb
    {
        [Description("GET Request")]
        GET,

        [Description("POST Request")]
        POST,

        [Description("PUT Request")]
        PUT,

        [Description("DELETE Request")]
        DELETE
    }
}
