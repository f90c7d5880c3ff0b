/*
 * Rejects numbers above a decimal bound. Validate turns numeric strings into decimals, then
 * validate compares int, long, decimal, double and float values against the bound. All other
 * values pass.
 */
using System;
using System.Globalization;

namespace TelraDex.Core.Validator.Rules
{
    public class MaxRule : ValidationRule
	{
       public static string DefaultMessage { get; set; } = "La valeur ne peut être supérieur à {{max}}";
       decimal maxValue { get; set; }

	   public override string Message
	   {
	      // The bound is formatted with the current culture.
	      get { return DefaultMessage.Replace("{{max}}", maxValue.ToString()); }
	   }


		public MaxRule(decimal value)
		{
			this.maxValue = value;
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
	         // Both '.' and ',' are treated as the decimal separator. Under a culture whose
	         // separator is ',', "12.5" becomes "12,5" and parses to 12.5m.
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
	            decimal intvalue;
	            // Without a separator, the string must parse as an integer, such as "150". A
	            // string that fails to parse stays a string and reaches validate's final pass.
	            if (decimal.TryParse(strValue, NumberStyles.Integer, CultureInfo.CurrentCulture, out intvalue))
	            {
	               value = intvalue;
	            }
	         }
	      }

	      return this.validate(value);
	   }

	   protected virtual bool validate(object value)
	   {
	      // Each type is compared in its own numeric space. int and long are widened to decimal,
	      // while for double and float the bound is converted instead.
	      if (value is int)
	      {
	         return (int) value <= this.maxValue;
	      }
	      if (value is long)
	      {
	         return (long) value <= this.maxValue;
	      }
	      if (value is decimal)
	      {
	         return (decimal) value <= this.maxValue;
	      }
	      if (value is double)
	      {
	         return (double) value <= (double) this.maxValue;
	      }
	      if (value is float)
	      {
	         return (float) value <= (float) this.maxValue;
	      }

	      // Types not listed above, including strings that failed to parse, are not range-checked.
	      return true;
	   }
   }

	public static class MaxRuleExtension
	{
		public static IValidationEntry Max(this IValidationEntry entry, decimal maxValue)
		{
			entry.AddRule(new MaxRule(maxValue));
			return entry;
		}
	}
}
