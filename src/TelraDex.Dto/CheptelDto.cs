/*
 * Holds one cheptel record with its Numero, consent flag, country link and last-call date;
 * ToString shows only the Numero.
 */
using System;

namespace TelraDex.Dto
{
	public class CheptelDto : EntityDto
	{
		#region Properties

		public Boolean? Consentement { get; set; }

		public String Numero { get; set; }

		public DateTime? DateDernierAppelEdel { get; set; }

		public PaysDto Pays { get; set; }

		public String PaysId { get; set; }

		#endregion

		#region ToString

		public override string ToString()
		{
			return Numero;
		}

		#endregion
	}
}
