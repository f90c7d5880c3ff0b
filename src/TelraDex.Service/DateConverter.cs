/*
 * Custom TinyCsvParser converters for dates and booleans: dates must match one exact format in the
 * invariant culture, booleans treat only "0" as false, and the nullable variants turn blank cells
 * into null.
 */
using System;
using System.Globalization;
using TinyCsvParser.TypeConverter;

namespace TelraDex.Service
{
    internal class DateConverter : ITypeConverter<DateTime>
    {
        private readonly string format;

        public DateConverter(string format)
        {
            this.format = format;
        }
        
        public Type TargetType => typeof(DateTime);

        public bool TryConvert(string value, out DateTime result)
        {
            // With format "yyyyMMdd" a value must have exactly eight digits, and any other shape
            // fails conversion and makes the row invalid. A value without an offset is read as
            // local time.
            return  DateTime.TryParseExact(
                value,
                format,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal,
                out result);
        }
    }

    internal class BooleanConverter : ITypeConverter<bool>
    {

        public Type TargetType => typeof(bool);

        public bool TryConvert(string value, out bool result)
        {
            // Never fails: "0" gives false, while "1", "" or any other text gives true.
            result = value != "0";
            return true;
        }
    }

    internal class BooleanNullConverter : ITypeConverter<bool?>
    {

        public Type TargetType => typeof(bool?);

        public bool TryConvert(string value, out bool? result)
        {
            // Blank or whitespace gives null, "0" gives false, and anything else gives true.
            result = string.IsNullOrWhiteSpace(value) ? (bool?)null : value != "0";
            return true;
        }
    }

    internal class NullDateConverter : ITypeConverter<DateTime?>
    {
        private readonly string format;

        public NullDateConverter(string format)
        {
            this.format = format;
        }

        public Type TargetType => typeof(DateTime?);

        public bool TryConvert(string value, out DateTime? result)
        {
            // An empty cell is a valid null, not a failed conversion.
            if(string.IsNullOrWhiteSpace(value)) {
                result = null;
                return true;
            }

            bool converted = DateTime.TryParseExact(
               value,
                format,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeLocal,
                out DateTime date);
            result = date;
            return converted;
        }
    }
}
