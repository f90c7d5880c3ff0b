/*
 * Notification error reference keyed by Code and country, carrying its per-language labels as a
 * list of RefLibelleErreurNotifDto entries.
 */
using System;
using System.Collections.Generic;

namespace TelraDex.Dto
{
	public class RefErreurNotifDto : IEntityDto
	{
		#region Propeties

		public String Code { get; set; }

		public DateTime DateMaj { get; set; }

		public PaysDto Pays { get; set; }

		public String PaysId { get; set; }

		public List<RefLibelleErreurNotifDto> RefLibelleErreurNotifs { get; set; }

		#endregion
	}
}
