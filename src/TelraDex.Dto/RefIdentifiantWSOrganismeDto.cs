/*
 * Holds a login and mdp pair for one CodeOrganisme, with a DateMaj timestamp.
 */
using System;

namespace TelraDex.Dto
{
	public class RefIdentifiantWSOrganismeDto
	{
		#region Propeties

		public String login { get; set; }

		public String mdp { get; set; }

		public String CodeOrganisme { get; set; }

		public DateTime DateMaj { get; set; }
		#endregion
	}
}
