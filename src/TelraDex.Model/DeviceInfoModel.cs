/*
 * Carries device and app details and renders them as a labelled, multi-line text block.
 */
using System;
using System.Text;

namespace TelraDex.Model
{
	public class DeviceInfoModel
	{
		public string Model { get; set; }
		public string Manufacturer { get; set; }
		public string Name { get; set; }
		public string Version { get; set; }
		public string Platform { get; set; }
		public string Idiom { get; set; }
		public string DeviceType { get; set; }
		public string VersionApp { get; set; }

		/// <summary>
		/// Output is a header, a dashed line and a blank line, then one "label = value" line per
		/// property in declaration order; a null property leaves nothing after the equals sign, so
		/// a null Model gives "Modèle = ".
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Infos appareil");
			sb.AppendLine("--------------");
			sb.AppendLine();
			sb.AppendLine("Modèle = " + Model);
			sb.AppendLine("Fabricant = " + Manufacturer);
			sb.AppendLine("Nom = " + Name);
			sb.AppendLine("Version = " + Version);
			sb.AppendLine("Plateforme = " + Platform);
			sb.AppendLine("Idiom = " + Idiom);
			sb.AppendLine("Type = " + DeviceType);
			sb.AppendLine("Version App = " + VersionApp);
			return sb.ToString();
		}
	}
}
