/*
 * Marks a value as required. Empty means null, an empty string, or an optional sentinel value. An
 * optional predicate switches the requirement off while it returns false.
 */
using System;
using MvvmCross.ViewModels;

namespace TelraDex.Core.Validator.Rules
{
    public class RequiredRule : ValidationRule
    {
        public static string DefaultMessage { get; set; } = "Ce champ est requis";
        private object emptyValue;
        private Func<bool> ifPredicate;


        public override string Message
        {
            get { return DefaultMessage; }
        }


        public RequiredRule(object emptyValue = null)
        {
            this.emptyValue = emptyValue;
        }

        public RequiredRule(Func<bool> ifPredicate, object emptyValue = null)
        {
            this.ifPredicate = ifPredicate;
            this.emptyValue = emptyValue;
        }

        public override bool Validate(object value)
        {
            // The predicate is evaluated on every check, so the requirement follows the current
            // state of whatever it reads.
            if (ifPredicate != null && ifPredicate() == false)
            {
                return true;
            }
            if (value is string)
            {
                bool returnValue = !string.IsNullOrEmpty((value as string));
                // The sentinel is compared through ToString, so Required("0") rejects the string
                // "0".
                if (returnValue && this.emptyValue != null)
                {
                    returnValue = emptyValue.ToString() != value.ToString();
                }
                return returnValue;
            }
            // A non-string value must differ from the sentinel. Required(0) rejects an int 0, and
            // with no sentinel a null value fails.
            return !Equals(value, emptyValue); // null != null = false
        }

    }

    public static class RequiredRuleExtension
	{
		public static IValidationEntry Required(this IValidationEntry entry, object emptyValue = null)
		{
			entry.AddRule(new RequiredRule(emptyValue));
			return entry;
		}

		/// <summary>
		/// No sentinel is passed, so the conditional form treats only null and empty strings as
		/// missing.
		/// </summary>
		public static IValidationEntry RequiredIf(this IValidationEntry entry, Func<bool> ifPredicate)
		{
			entry.AddRule(new RequiredRule(ifPredicate));
			return entry;
		}
	}
}
