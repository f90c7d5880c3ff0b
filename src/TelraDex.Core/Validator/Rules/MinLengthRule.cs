using System;

namespace TelraDex.Core.Validator.Rules
{
    public class MinLengthRule : ValidationRule
    {
        public static string DefaultMessage { get; set; } = "{{min}} caractères minimum";
        int minLength { get; set; }

        public override string Message
        {
            // Uses a text placeholder, not String.Format; a minimum of 3 gives "3 caractères
            // minimum".
            get { return DefaultMessage.Replace("{{min}}", minLength.ToString()); }
        }


        public MinLengthRule(int minLength)
        {
            this.minLength = minLength;
        }

        public override bool Validate(object value)
        {
            // Null and non-string values pass; an empty string fails whenever minLength is above
            // zero.
            if (value is string && value != null && (value as string).Length < minLength) return false;
            return true;
        }

    }

	public static class MinLengthRuleExtension
	{
		public static IValidationEntry MinLength(this IValidationEntry entry, int minLength)
		{
			entry.AddRule(new MinLengthRule(minLength));
			return entry;
		}
	}
}
