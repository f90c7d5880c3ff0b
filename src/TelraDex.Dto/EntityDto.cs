/*
 * Base for DTOs that share a string Id and a DateMaj timestamp.
 */
using System;

namespace TelraDex.Dto
{
	public abstract class EntityDto : IEntityDto
	{
		#region Properties

		public String Id { get; set; }

		public DateTime DateMaj { get; set; }

		#endregion
	}
}
