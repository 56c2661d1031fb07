/*
 * Reads a named request value and converts it to the type of the given default, returning the
 * default when the value is missing, empty or unparsable.
 */
using System.Web;

namespace Dorvatix.Mobile.TemplateProvider.Extensions
{
    internal static class RequestExtensions
    {
        public static T GetValue<T>(this HttpRequest request, string paramName, T defaultValue)
        {
            var value = HttpContext.Current.Request[paramName];
            if(string.IsNullOrEmpty(value))
                return defaultValue;

            // The runtime type of defaultValue picks the parse: GetValue("id", 0) gives 42 for
            // "42" and 0 for "abc"; any other T receives the raw string through an object cast.
            if(defaultValue is int)
            {
                int intValue;
                if (!int.TryParse(value, out intValue))
                    return defaultValue;

                return (T) (object) intValue;
            }
            if (defaultValue is bool)
            {

                bool boolValue;

                if (!bool.TryParse(value, out boolValue))
                    return defaultValue;

                return (T)(object)boolValue;        
            }

            return (T) (object) value;
        }
    }
}
