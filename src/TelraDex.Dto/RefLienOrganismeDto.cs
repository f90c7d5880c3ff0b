/*
 * Maps a country, a cheptel number and a departement number to a CodeOrganisme, with a DateMaj
 * timestamp.
 */
using System;

namespace TelraDex.Dto
{
	public class RefLienOrganismeDto : IEntityDto
	{
		#region Propeties

		public PaysDto Pays { get; set; }
		public String CodePays { get; set; }

		public String NumeroCheptel { get; set; }

		public String NumeroDepartement { get; set; }

		public String CodeOrganisme { get; set; }

		public DateTime DateMaj { get; set; }
		#endregion
	}
}
