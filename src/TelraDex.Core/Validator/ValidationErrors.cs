/*
 * Snapshot list of failing rules, copied from an entry's errors each time they are published.
 */
using System.Collections.Generic;

namespace TelraDex.Core.Validator
{
    internal class ValidationErrors : List<IValidationRule>, IValidationErrors
	{
		public ValidationErrors(IEnumerable<IValidationRule> collection)
			: base(collection)
		{
		}
	}
}
