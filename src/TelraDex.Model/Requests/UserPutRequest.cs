/*
 * OldLogin and NewLogin must be non-empty; isVersionLight is a bool, so it always passes Required.
 */
using System.ComponentModel.DataAnnotations;

namespace TelraDex.Model.Requests
{
    public class UserPutRequest
    {
        [Required]
        public string OldLogin { get; set; }
		[Required]
        public string NewLogin { get; set; }
        [Required]
        public bool isVersionLight { get; set; }
    }
}
