/*
 * Notification state reference identified by Code, with a translated Caption.
 */
using TelraDex.Resources;
using System;
using System.Text;

namespace TelraDex.Dto
{
	public class RefEtatNotifDto : IEntityDto
	{
		#region Properties

		public String Code { get; set; }

		public String CodeTrad { get; set; }

		public DateTime DateMaj { get; set; }

		public String Caption
		{
			get
			{
				// A null or empty CodeTrad gives an empty string; a key missing from AppResources
				// gives null from ResourceManager.
				if (!String.IsNullOrEmpty(CodeTrad))
					return AppResources.ResourceManager.GetString(CodeTrad);
				return String.Empty;
			}
		}

		#endregion
	}
}
