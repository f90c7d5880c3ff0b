using System;

namespace TelraDex.Common.Exceptions
{
	/// <summary>
	/// Erreur métier : son message est montré tel quel à l'utilisateur.
	/// </summary>
	public class MetierException : Exception
	{
		#region Constructors

		public MetierException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Keeps the underlying failure as inner exception; only this message is shown.
		/// </summary>
		public MetierException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		#endregion
	}
}
