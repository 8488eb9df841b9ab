/*
 * Provides enum-to-text helpers that prefer a member's DescriptionAttribute and fall back to the
 * member's name.
 */
using System.ComponentModel;
using System.Linq;

namespace Intel.DSA.CrossCommonCore.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Looks up the member whose name equals ToString(); for FileExtensionType.Zip this finds
        /// ".zip". An undefined or combined value has no matching member, so its ToString() text is
        /// returned.
        /// </summary>
        public static string GetDescription(this System.Enum GenericEnum)
        {
            System.Type genericEnumType = GenericEnum.GetType();
            var memberInfo = genericEnumType.GetMember(GenericEnum.ToString());
            if ((memberInfo != null) && (memberInfo.Length > 0))
            {
                var _Attribs = memberInfo[0]
                    .GetCustomAttributes(typeof(DescriptionAttribute), false);
                if ((_Attribs != null) && (_Attribs.Count() > 0))
                {
                    return ((System.ComponentModel.DescriptionAttribute)_Attribs.ElementAt(0)).Description;
                }
            }
            return GenericEnum.ToString();
        }

        /// <summary>
        /// This extension method is used to fetch the string from bootstrap with proper casing 
        /// for the installation telemetry.
        /// </summary>
        /// <param name="GenericEnum"></param>
        /// <returns></returns>
        public static string GetInstallationTelemetryDescription(this System.Enum GenericEnum)
        {
            // Lowercases the result, e.g. Unsupported becomes "unsupported".
            return GetDescription(GenericEnum).ToLower();
        }
    }
}
