/*
 * Concrete IAAbstractDto with no members of its own beyond the shared base.
 */
namespace TelraDex.Dto
{
	public class IADto : IAAbstractDto
	{
		public IADto()
		{
		}
	}
}
