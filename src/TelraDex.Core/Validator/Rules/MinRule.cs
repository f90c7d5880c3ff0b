/*
 * Lower-bound counterpart of MaxRule. It turns numeric strings into decimal or int values, then
 * requires value >= minValue. Null and unrecognised types pass. The protected validate lets
 * PositiveRule keep this parsing and change only the comparison.
 */
using System;
using System.Globalization;

namespace TelraDex.Core.Validator.Rules
{
    public class MinRule : ValidationRule
    {
        public static string DefaultMessage { get; set; } = "La valeur ne peut être inferieure à {{min}}";
        /// <summary>
        /// Protected so that PositiveRule can compare against the same bound.
        /// </summary>
        protected decimal minValue { get; set; }

        public override string Message
        {
            get { return DefaultMessage.Replace("{{min}}", minValue.ToString()); }
        }


        public MinRule(decimal value)
        {
            this.minValue = value;
        }

        public override bool Validate(object value)
        {
            if (value == null)
            {
                return true;
            }
            //unwrap T from "Nullable<T>" type if needed
            Type underlyingType = Nullable.GetUnderlyingType(value.GetType());
            if (underlyingType != null)
            {
                return this.Validate(Convert.ChangeType(value, underlyingType));
            }

            //try to change string value to decimal value
            if (value is string)
            {
                string strValue = value as string;
                // A '.' or ',' is mapped to the current culture's decimal separator, so "0,5" and
                // "0.5" both parse to 0.5m.
                if (strValue.Contains(".") || strValue.Contains(","))
                {
                    string ns = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    decimal decValue;
                    if (decimal.TryParse(strValue.Replace(".", ns).Replace(",", ns), out decValue))
                    {
                        value = decValue;
                    }
                }
                else
                {
                    int intvalue;
                    // Integer strings go through int.TryParse, so "3" becomes 3 and is then
                    // compared as 3 >= minValue.
                    if (int.TryParse(strValue, out intvalue))
                    {
                        value = intvalue;
                    }
                }
            }

            return this.validate(value);
        }

        protected virtual bool validate(object value)
        {
            if (value is int)
            {
                // Example: with minValue 1, int 0 fails and 1 passes, since the check is
                // inclusive.
                return (int)value >= minValue;
            }
            if (value is long)
            {
                return (long)value >= minValue;
            }
            if (value is decimal)
            {
                return (decimal)value >= minValue;
            }
            if (value is double)
            {
                return (double)value >= (double)minValue;
            }
            if (value is float)
            {
                return (float)value >= (float)minValue;
            }

            // Values of other types are not range-checked and pass.
            return true;
        }

    }

    public static class MinRuleExtension
    {
        public static IValidationEntry Min(this IValidationEntry entry, decimal minValue)
        {
            entry.AddRule(new MinRule(minValue));
            return entry;
        }
    }
}
