/*
 * Serializes any object to JSON using its runtime type, so members of derived classes are written;
 * null gives "null".
 */
using System.Text.Json;

namespace Lib.Serialize
{
    public static class Json
    {
        public static string ToJson(this object value, bool indented)
        {
            return JsonSerializer.Serialize(value, value?.GetType() ?? typeof(object), new JsonSerializerOptions { WriteIndented = indented });
        }
    }
}
