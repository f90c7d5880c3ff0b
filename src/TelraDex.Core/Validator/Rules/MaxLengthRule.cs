/*
 * Rejects strings longer than a fixed length. Any other value, including null, passes.
 */
using System;
using Microsoft.Extensions.Logging;

namespace TelraDex.Core.Validator.Rules
{
    public class MaxLengthRule : ValidationRule
	{
       public static string DefaultMessage { get; set; } = "{0} caractères maximum";
      int maxLength { get; set; }

	   public override string Message
	   {
	      // DefaultMessage uses a {0} placeholder, so MaxLength(20) yields "20 caractères
	      // maximum".
	      get { return String.Format(DefaultMessage, maxLength); }
	   }


		public MaxLengthRule(int maxLength)
		{
			this.maxLength = maxLength;
		}

		public override bool Validate(object value)
		{
			if(value != null)
			{
                // Example: with maxLength 5, "abcdef" (length 6) fails and "abcde" passes.
                if (value is string && (value as string).Length > maxLength) return false;
			}

            return true;
		}

	}

	public static class MaxLengthRuleExtension
	{
		public static IValidationEntry MaxLength(this IValidationEntry entry, int maxLength)
		{
			entry.AddRule(new MaxLengthRule(maxLength));
			return entry;
		}
	}
}
