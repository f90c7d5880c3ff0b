/*
 * An empty marker interface; TaureauCheptelDto implements it without deriving from EntityDto.
 */
namespace TelraDex.Dto
{
	public interface IEntityDto
	{
	}
}
