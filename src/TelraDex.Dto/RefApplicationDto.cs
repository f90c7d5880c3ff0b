/*
 * Key-value reference entry: a Code paired with a string Valeur, plus Id and DateMaj.
 */
using System;

namespace TelraDex.Dto
{
	public class RefApplicationDto : IEntityDto
	{
		#region Properties

		public String Id { get; set; }

		public String Code { get; set; }

		public DateTime DateMaj { get; set; }

		public String Valeur { get; set; }

		#endregion
	}
}
