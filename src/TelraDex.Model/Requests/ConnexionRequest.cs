/*
 * Carries login credentials; both fields must be non-empty to pass validation.
 */
using System.ComponentModel.DataAnnotations;

namespace TelraDex.Model.Requests
{
	public class ConnexionRequest
	{
        [Required]
		public string Login { get; set; }
        [Required]
		public string Password { get; set; }
	}
}
