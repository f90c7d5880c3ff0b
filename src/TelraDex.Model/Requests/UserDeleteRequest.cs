/*
 * Carries one Login, which must be non-null and non-empty.
 */
using System.ComponentModel.DataAnnotations;

namespace TelraDex.Model.Requests
{
    public class UserDeleteRequest
    {
        [Required]
        public string Login { get; set; }
    }
}
