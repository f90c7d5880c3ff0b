/*
 * Validation rule that passes when a value equals another property's current value. Its fluent
 * extension registers the rule on an entry and links the entry to the compared property.
 */
using System;
using MvvmCross.ViewModels;

namespace TelraDex.Core.Validator.Rules
{
    public class EqualsToRule : ValidationRule
    {
        public static string DefaultMessage { get; set; } = "La valeur ne correspond pas";
        private Func<object> selector;

        public override string Message
        {
            get { return DefaultMessage; }
        }


        public EqualsToRule(Func<object> selector)
        {
            this.selector = selector;
        }

        public override bool Validate(object value)
        {
            // A null value passes, leaving emptiness checks to RequiredRule.
            if (value == null)
            {
                return true;
            }
            return value.Equals(selector());
        }

    }

    public static class EqualsToRuleExtension
{
    public static IValidationEntry EqualsTo(this IValidationEntry entry, System.Linq.Expressions.Expression<Func<object>> property)
    {
        // The expression body must be a plain member access such as () => Password. The property
        // is then read from the entry's own view model on every check.
        System.Reflection.PropertyInfo prop = ((System.Linq.Expressions.MemberExpression)property.Body).Member as System.Reflection.PropertyInfo;

        Func<object> selector = () => prop.GetValue(entry.ViewModel);
        entry.AddRule(new EqualsToRule(() => selector()));
        // Linking makes a change to the compared property revalidate this entry as well.
        entry.LinkTo(property);
        return entry;
    }
}
}
