/*
 * Describes one language by Code and Libelle; ToString returns the Libelle, so displays show the
 * label.
 */
using System;

namespace TelraDex.Dto
{
	public class LangageDto : EntityDto
	{
		#region Properties

		public String Code { get; set; }

		public String Libelle { get; set; }

		#endregion

		#region ToString

		public override string ToString()
		{
			return Libelle;
		}

		#endregion
	}
}
