/*
 * Sexage reference whose Caption resolves CodeTrad through AppResources.
 */
using System;
using System.Text;
using TelraDex.Resources;

namespace TelraDex.Dto
{
	public class RefSexageDto : IEntityDto
	{
		#region Propeties

		public String Code { get; set; }

		public String CodeTrad { get; set; }

		public DateTime DateMaj { get; set; }

		public String Caption
		{
			// Only a null CodeTrad short-circuits to empty; an empty string still goes to the
			// resource lookup.
			get { return CodeTrad == null ? String.Empty : AppResources.ResourceManager.GetString(CodeTrad); }
		}

		#endregion
	}
}
