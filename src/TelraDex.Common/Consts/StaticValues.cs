namespace TelraDex.Common.Consts
{
	/// <summary>
	/// Constants shared across projects, such as the media file-name date format.
	/// </summary>
	public static class StaticValues
	{
		#region Constants

		/// <summary>
		/// Format de la date en tête des noms de fichiers médias (ex : 20240501102030_FR1234567890.png).
		/// </summary>
		public const string FileNameDateFormat = "yyyyMMddHHmmss";

		#endregion
	}
}
