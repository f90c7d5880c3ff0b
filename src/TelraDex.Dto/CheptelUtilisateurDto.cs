/*
 * Links one cheptel to one utilisateur, carrying each side both as an object and as its Id.
 */
using System;

namespace TelraDex.Dto
{
	public class CheptelUtilisateurDto
	{
		public CheptelDto Cheptel { get; set; }

		public String CheptelId { get; set; }

		public UtilisateurDto Utilisateur { get; set; }

		public String UtilisateurId { get; set; }
	}
}
