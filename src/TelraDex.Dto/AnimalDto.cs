/*
 * Carries one animal's data between layers: its numbers, parents, country, herd, presences and
 * calving history, plus a selection flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelraDex.Resources;

namespace TelraDex.Dto
{
	public class AnimalDto : EntityDto, IAnimalDto
	{
		#region Properties

		public CheptelDto Cheptel { get; set; }

		public String CheptelId { get; set; }

		public String CodePaysMere { get; set; }

		public String CodePaysPere { get; set; }

		/// <summary>
		/// Recomputed on each read: the calving with the latest date fills the DateDernierVelage
		/// resource; a null or empty history gives the VelageNoDate text.
		/// </summary>
		public String DateDernierVelage
		{
			get
			{
				var dernierVelage = HistoriqueVelages?.OrderByDescending(o => o.DateVelage).FirstOrDefault();

				// In a custom format, "/" becomes the current culture's date separator, so the
				// shown text follows the device culture.
				return dernierVelage != null
					? String.Format(AppResources.DateDernierVelage, dernierVelage.DateVelage.ToString("dd/MM/yyyy"))
					: AppResources.VelageNoDate;
			}
		}

		public DateTime? DateNaissance { get; set; }

		public List<HistoriqueVelageDto> HistoriqueVelages { get; set; }

		public Boolean IsSelected { get; set; }

		public String Nom { get; set; }

		public String NomMere { get; set; }

		public String NomPere { get; set; }

		public String NumeroOfficiel { get; set; }

		public String NumeroOfficielMere { get; set; }

		public String NumeroOfficielPere { get; set; }

		public String NumeroTravail { get; set; }

		public PaysDto Pays { get; set; }

		public String PaysId { get; set; }

		public List<PresenceDto> Presences { get; set; }

		public String Race { get; set; }

		#endregion
	}
}
