/*
 * Records one DateVelage for an animal in a cheptel, holding each link both as an Id and as an
 * object.
 */
using System;

namespace TelraDex.Dto
{
	public class HistoriqueVelageDto : EntityDto
	{
		#region Properties

		public String CheptelId { get; set; }
		public String AnimalId { get; set; }
		public DateTime DateVelage { get; set; }
		public AnimalDto Animal { get; set; }
		public CheptelDto Cheptel { get; set; }

		#endregion
	}
}
