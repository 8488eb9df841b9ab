/*
 * Serializes any IDictionarizable to JSON through its dictionary form, reusing one
 * JavaScriptSerializer that is created on first use.
 */
namespace Intel.DCA.EventLogCollection
{
    using System.Web.Script.Serialization;

    public static class JsonHelper
    {
        private static JavaScriptSerializer s_Serializer;

        public static string ToJson(this IDictionarizable source)
        {
            var result = string.Empty;
            s_Serializer = s_Serializer ?? new JavaScriptSerializer();
            result = s_Serializer.Serialize(source.ToDictionary());
            return result;
        }
    }
}
