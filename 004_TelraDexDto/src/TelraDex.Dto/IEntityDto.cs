using System;

namespace TelraDex.Dto
{
	public interface IEntityDto
	{
		DateTime DateMaj { get; set; }
	}
}
