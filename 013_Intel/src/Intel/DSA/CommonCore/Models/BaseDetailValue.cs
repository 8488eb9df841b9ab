/*
 * Wraps single telemetry detail values of many types behind one abstract base, so that callers can
 * hold them together and read each one as a string through GetValue. Each subclass stores the
 * value passed to its constructor in a readonly field and turns it into text only when GetValue is
 * called. Enum-backed subclasses return the enum's ToString text, numeric and bool subclasses use
 * their default ToString, and the string subclass returns its value unchanged. The DateTime
 * subclass is the only one that applies an explicit format, taken from
 * TelemetryController.XML_DATE_FORMAT.
 */
namespace Intel.DSA.CommonCore.Models
{
    /// <summary>
    /// Common base for detail values, letting a value of any kind be handled as BaseDetailValue and
    /// read back as text.
    /// </summary>
    public abstract class BaseDetailValue
    {
        /// <summary>
        /// Each override builds its text from the value fixed at construction, so repeated calls on
        /// one instance return the same kind of result.
        /// </summary>
        public abstract string GetValue();
    }

    public class TelemetryAppNameValue : BaseDetailValue
    {
        private readonly TelemetryAppNameValueEnum _value;

        public override string GetValue()
        {
            // Enum ToString gives the member name; a value cast from a number with no matching
            // member comes back as that number in text form instead.
            return _value.ToString();
        }

        /// <summary>
        /// The field is readonly and set only here, so an instance cannot be changed after it is
        /// built.
        /// </summary>
        public TelemetryAppNameValue(TelemetryAppNameValueEnum value)
        {
            _value = value;
        }
    }

    public class TelemetryRestApiNameValue : BaseDetailValue
    {
        private readonly TelemetryRestApiNameValueEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryRestApiNameValue(TelemetryRestApiNameValueEnum value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Follows the same wrap-and-ToString pattern as the other enum-backed values, here over
    /// TelemetrySettingKindEnum.
    /// </summary>
    public class TelemetrySettingKind : BaseDetailValue
    {
        private readonly TelemetrySettingKindEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetrySettingKind(TelemetrySettingKindEnum value)
        {
            _value = value;
        }
    }

    public class TelemetryExternalApiNameValue : BaseDetailValue
    {
        private readonly TelemetryExternalApiNameValueEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryExternalApiNameValue(TelemetryExternalApiNameValueEnum value)
        {
            _value = value;
        }
    }

    public class TelemetryUserActionValue : BaseDetailValue
    {
        private readonly TelemetryUserActionValueEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryUserActionValue(TelemetryUserActionValueEnum value)
        {
            _value = value;
        }
    }

    public class TelemetryLanguageValue : BaseDetailValue
    {
        private readonly LanguageSetting _value;

        public override string GetValue()
        {
            // Gives the LanguageSetting member name of the stored value, not a culture code
            // derived from it.
            return _value.ToString();
        }

        public TelemetryLanguageValue(LanguageSetting value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Wraps a SourceEnvironment value and reports its member name as text.
    /// </summary>
    public class TelemetrySourceEnvironmentValue : BaseDetailValue
    {
        private readonly SourceEnvironment _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetrySourceEnvironmentValue(SourceEnvironment value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Wraps an AutoCheckScanFrequency value and reports its member name as text.
    /// </summary>
    public class TelemetryAutoScanValue : BaseDetailValue
    {
        private readonly AutoCheckScanFrequency _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryAutoScanValue(AutoCheckScanFrequency value)
        {
            _value = value;
        }
    }

    public class TelemetryIntValue : BaseDetailValue
    {
        private readonly int _value;

        public override string GetValue()
        {
            // Int32.ToString with no format uses the current culture, so a value such as -5 is
            // written with that culture's negative sign.
            return _value.ToString();
        }

        public TelemetryIntValue(int value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Holds values from 0 to 4294967295; 4294967295 stays positive here, where the same bits read
    /// as an int would give -1.
    /// </summary>
    public class TelemetryUintValue : BaseDetailValue
    {
        private readonly uint _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryUintValue(uint value)
        {
            _value = value;
        }
    }

    public class TelemetryBoolValue : BaseDetailValue
    {
        private readonly bool _value;

        public override string GetValue()
        {
            // Boolean.ToString yields "True" or "False" with a leading capital, so true becomes
            // "True".
            return _value.ToString();
        }

        public TelemetryBoolValue(bool value)
        {
            _value = value;
        }
    }

    public class TelemetryStringValue : BaseDetailValue
    {
        private readonly string _value;

        public override string GetValue()
        {
            // Returns the stored reference with no conversion; a null passed to the constructor
            // comes back as null.
            return _value;
        }

        public TelemetryStringValue(string value)
        {
            _value = value;
        }
    }

    public class TelemetryDateTimeValue : BaseDetailValue
    {
        private readonly System.DateTime _value;

        public override string GetValue()
        {
            // Formats with the format string defined in TelemetryController under the current
            // culture, so the text layout depends on that constant.
            return _value.ToString(Controllers.Telemetry.TelemetryController.XML_DATE_FORMAT);
        }

        public TelemetryDateTimeValue(System.DateTime value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Reports which REST API failure kind occurred, as the member name of
    /// TelemetryRestApiFailureKindEnum.
    /// </summary>
    public class TelemetryRestApiFailureKind : BaseDetailValue
    {
        private readonly TelemetryRestApiFailureKindEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryRestApiFailureKind(TelemetryRestApiFailureKindEnum value)
        {
            _value = value;
        }
    }

    public class TelemetryScanFailureKind : BaseDetailValue
    {
        private readonly TelemetryScanFailureKindEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryScanFailureKind(TelemetryScanFailureKindEnum value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Wraps TelemetryOptaneRstFailureKindEnum and reports its member name, like the other
    /// failure-kind values.
    /// </summary>
    public class TelemetryOptaneRstFailureKind : BaseDetailValue
    {
        private readonly TelemetryOptaneRstFailureKindEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryOptaneRstFailureKind(TelemetryOptaneRstFailureKindEnum value)
        {
            _value = value;
        }
    }

    public class TelemetryOemCustomizedValue : BaseDetailValue
    {
        private readonly TelemetryOemCustomizedValueEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryOemCustomizedValue(TelemetryOemCustomizedValueEnum value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Wraps TelemetryResultValueEnum and reports its member name as text.
    /// </summary>
    public class TelemetryResultValue : BaseDetailValue
    {
        private readonly TelemetryResultValueEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryResultValue(TelemetryResultValueEnum value)
        {
            _value = value;
        }
    }

    public class TelemetryDownloadKind : BaseDetailValue
    {
        private readonly TelemetryDownloadKindEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryDownloadKind(TelemetryDownloadKindEnum value)
        {
            _value = value;
        }
    }

    public class TelemetryInstallKind : BaseDetailValue
    {
        private readonly TelemetryInstallKindEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryInstallKind(TelemetryInstallKindEnum value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Stores a TelemetryUpdateKindEnum even though the class name ends in Value; GetValue gives
    /// that enum's member name.
    /// </summary>
    public class TelemetryUpdateValue : BaseDetailValue
    {
        private readonly TelemetryUpdateKindEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryUpdateValue(TelemetryUpdateKindEnum value)
        {
            _value = value;
        }
    }

    public class TelemetryExternalApiFailureKind : BaseDetailValue
    {
        private readonly TelemetryExternalApiFailureKindEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryExternalApiFailureKind(TelemetryExternalApiFailureKindEnum value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Stores a TelemetryTrayPollErrorKindEnum; the text from GetValue is that enum's member name.
    /// </summary>
    public class TelemetryTrayPollFailureKind : BaseDetailValue
    {
        private readonly TelemetryTrayPollErrorKindEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryTrayPollFailureKind(TelemetryTrayPollErrorKindEnum value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Wraps TelemetryHandledExceptionKindEnum and reports its member name as text.
    /// </summary>
    public class TelemetryHandledExceptionKind : BaseDetailValue
    {
        private readonly TelemetryHandledExceptionKindEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryHandledExceptionKind(TelemetryHandledExceptionKindEnum value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Wraps TelemetryUnexpectedDataKindEnum and reports its member name as text.
    /// </summary>
    public class TelemetryUnexpectedDataKind : BaseDetailValue
    {
        private readonly TelemetryUnexpectedDataKindEnum _value;

        public override string GetValue()
        {
            return _value.ToString();
        }

        public TelemetryUnexpectedDataKind(TelemetryUnexpectedDataKindEnum value)
        {
            _value = value;
        }
    }

    /// <summary>
    /// Wraps a UserLanguage value, a different type from the LanguageSetting held by
    /// TelemetryLanguageValue.
    /// </summary>
    public class TelemetryUserLanguageValue : BaseDetailValue
    {
        private readonly UserLanguage _value;

        public override string GetValue()
        {
            // Calls UserLanguage's own ToString, so the text produced depends on how that type
            // defines it.
            return _value.ToString();
        }

        public TelemetryUserLanguageValue(UserLanguage value)
        {
            _value = value;
        }
    }
}
