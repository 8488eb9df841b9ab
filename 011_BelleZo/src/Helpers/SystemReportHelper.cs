/*
 * Maps SystemGather.xml attribute strings to enums with a case-insensitive parse, each enum
 * falling back to its own default when the text does not parse, and maps component types to report
 * categories.
 */
using System;
using BelleZo.Models;
using Intel.DSA.CommonCore.Models;
using Intel.DSA.CommonCore.Models.ManifestTypes;

namespace BelleZo.Helpers
{
    /// <summary>
    /// Reads the attribute values of SystemGather.xml as their enums.
    /// </summary>
    public static class SystemReportHelper
    {
        public static SystemReportCategory CategoryFromString(string value)
        {
            return FromString(value, SystemReportCategory.Unknown);
        }

        public static SystemGatherNodeType SystemGatherNodeTypeFromString(string value)
        {
            return FromString(value, SystemGatherNodeType.Default);
        }

        public static SystemGatherNodeWmiFilterType SystemGatherNodeWmiFilterTypeFromString(string value)
        {
            return FromString(value, SystemGatherNodeWmiFilterType.None);
        }

        public static SystemGatherNodeFilterMatch SystemGatherNodeFilterMatchFromString(string value)
        {
            // An unknown or missing match mode falls back to Exact.
            return FromString(value, SystemGatherNodeFilterMatch.Exact);
        }

        public static SystemGatherQueryType SystemGatherQueryTypeFromString(string value)
        {
            return FromString(value, SystemGatherQueryType.Unknown);
        }

        public static WmiDriverProperty WmiDriverPropertyFromString(string value)
        {
            return FromString(value, WmiDriverProperty.Unknown);
        }

        public static SystemGatherQueryValueConversionType SystemGatherQueryValueConversionTypeFromString(string value)
        {
            return FromString(value, SystemGatherQueryValueConversionType.None);
        }

        public static SystemReportCategory CategoryFromComponentType(ComponentType componentType)
        {
            switch (componentType)
            {
                case ComponentType.GenericGraphics: return SystemReportCategory.Graphics;
                case ComponentType.GenericHdAudio: return SystemReportCategory.Audio;
                // Every component type other than these two, including ones added later, reports
                // as Other.
                default: return SystemReportCategory.Other;
            }
        }

        private static T FromString<T>(string value, T defaultValue) where T : struct
        {
            // Enum.TryParse also accepts numeric text and comma-separated names, so "7" parses
            // even when no member has that value; null or empty text gives the default.
            return Enum.TryParse(value, true, out T result) ? result : defaultValue;
        }
    }
}
