/*
 * Links a bull to a herd with a favourite flag and an update time, holding both ids and both
 * objects.
 */
using System;

namespace TelraDex.Dto
{
	public class TaureauCheptelDto : IEntityDto
	{
		#region Properties

		public CheptelDto Cheptel { get; set; }

		public DateTime DateMaj { get; set; }

		public String IdCheptel { get; set; }

		public String IdTaureau { get; set; }

		public Boolean IsFavori { get; set; }

		public TaureauDto Taureau { get; set; }

		#endregion
	}
}
