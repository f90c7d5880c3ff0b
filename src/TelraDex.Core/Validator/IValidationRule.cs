/*
 * One check on a value, with the message shown when it fails.
 */
using System;

namespace TelraDex.Core.Validator
{
	public interface IValidationRule
	{
		string Message { get; }

		bool Validate(Object value);
	}
}
