/*
 * Carries a bull's data: numbers, name, breed, country of origin and country of use, each country
 * as both an id and an object, plus two nullable flags.
 */
using System;

namespace TelraDex.Dto
{
	public class TaureauDto : EntityDto, IAnimalDto
	{
		#region Properties

		public Boolean? IsFromFavoris { get; set; }

		public Boolean? Local { get; set; }

		public String Nom { get; set; }

		public String NumeroOfficiel { get; set; }

		public String NumeroTravail { get; set; }

		public PaysDto Pays { get; set; }

		public String PaysId { get; set; }

		public PaysDto PaysUtilisation { get; set; }

		public String PaysUtilisationId { get; set; }

		public String Race { get; set; }

		#endregion
	}
}
