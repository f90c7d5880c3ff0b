/*
 * Records an animal's stay in a cheptel from DateEntree; a null DateSortie means no exit date is
 * recorded.
 */
using System;

namespace TelraDex.Dto
{
	public class PresenceDto
	{
		#region Propeties
		public AnimalDto Animal { get; set; }
		public String AnimalId { get; set; }
		public CheptelDto Cheptel { get; set; }
		public String CheptelId { get; set; }
		public DateTime DateEntree { get; set; }
		public DateTime? DateSortie { get; set; }
		#endregion
	}
}
