using System.IO;
using TelraDex.Common.Logging;

namespace TelraDex.Common.Helpers
{
	public static class LogHelper
	{
		#region Methods

		/// <summary>
		/// Supprime un fichier de log, même s'il est ouvert par le logger (il sera recréé à la prochaine écriture).
		/// </summary>
		public static void Delete(string path)
		{
			// Dropping the shared writer makes the next log line reopen and recreate the file.
			TelraDexLogger.Fermer(path);
			File.Delete(path);
		}

		#endregion
	}
}
