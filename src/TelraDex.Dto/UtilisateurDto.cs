/*
 * User record with Login, the isVersionLight and admin flags, LoginEdel and MdpEdel strings, and
 * an optional DateSuppression.
 */
using System;

namespace TelraDex.Dto
{
	public class UtilisateurDto : EntityDto
	{
		#region Propeties

		public String Login { get; set; }
		public Boolean isVersionLight { get; set; }
		public String LoginEdel { get; set; }
		public String MdpEdel { get; set; }
		public Boolean admin { get; set; }
		public DateTime? DateSuppression { get; set; }

		#endregion
	}
}
