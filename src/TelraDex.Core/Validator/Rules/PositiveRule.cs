/*
 * Requires a value strictly greater than zero. It reuses MinRule's null handling, string parsing
 * and message with a bound of 0.
 */
namespace TelraDex.Core.Validator.Rules
{
    public class PositiveRule : MinRule
	{
		public PositiveRule() : base(0)
		{
		}

		/// <summary>
		/// Same type dispatch as MinRule.validate but with &gt;, so 0 and "0" fail while 0.01 and
		/// "1" pass.
		/// </summary>
		protected override bool validate(object value)
		{
            if (value is int)
            {
                return (int)value > minValue;
            }
            if (value is long)
            {
                return (long)value > minValue;
            }
            if (value is decimal)
            {
                return (decimal)value > minValue;
            }
            if (value is double)
            {
                return (double)value > (double)minValue;
            }
            if (value is float)
            {
                return (float)value > (float)minValue;
            }

            return true;
        }
    }

	public static class PositiveRuleExtension
	{
		public static IValidationEntry Positive(this IValidationEntry entry)
		{
			entry.AddRule(new PositiveRule());
			return entry;
		}
	}
}
