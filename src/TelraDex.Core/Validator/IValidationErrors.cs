/*
 * Failing rules of one entry, held as a list of IValidationRule.
 */
using System.Collections.Generic;

namespace TelraDex.Core.Validator
{
	public interface IValidationErrors : IList<IValidationRule>
	{
	}
}
