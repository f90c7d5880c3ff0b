/*
 * Carries a single PublicKey string and nothing else.
 */
namespace TelraDex.Model.Responses
{
	public class ConnexionResponse
	{
		public string PublicKey { get; set; }
	}
}
