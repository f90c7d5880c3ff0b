/*
 * One language's label for a notification error, linked back to its RefErreurNotifDto by code and
 * country Id.
 */
using System;

namespace TelraDex.Dto
{
	public class RefLibelleErreurNotifDto : IEntityDto
	{
		#region Fields

		private String libelle;

		#endregion

		#region Propeties

		public string CodeRefErreurNotif { get; set; }

		public DateTime DateMaj { get; set; }

		public virtual LangageDto Langage { get; set; }

		public String LangageId { get; set; }

		public String Libelle { get => libelle; set => libelle = value; }

		public String PaysIdRefErreurNotif { get; set; }

		public RefErreurNotifDto RefErreurNotif { get; set; }
		#endregion

		#region Properties

		public String Caption
		{
			// Null parts concatenate as empty, so code "E1" with no Libelle yields "E1 - ".
			get { return CodeRefErreurNotif + " - " + Libelle; }
		}

		#endregion
	}
}
