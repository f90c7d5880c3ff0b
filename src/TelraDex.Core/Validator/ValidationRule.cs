/*
 * Base for rules: Validate returns true when a value passes, and Message describes the failure.
 */
using System;

namespace TelraDex.Core.Validator
{
    public abstract class ValidationRule : IValidationRule
	{
		public abstract string Message { get; }

		public abstract bool Validate(Object value);
	}
}
