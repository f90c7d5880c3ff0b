/*
 * Race reference with IdRace, a short and a full Libelle, and DateMaj.
 */
using System;

namespace TelraDex.Dto
{
	public class RefRaceDto : IEntityDto
	{
		public String IdRace { get; set; }
		public String LibelleCourt{ get; set; }
		public String Libelle { get; set; }
		public DateTime DateMaj { get; set; }
	}
}
