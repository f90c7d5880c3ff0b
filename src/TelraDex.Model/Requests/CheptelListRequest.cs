/*
 * Identifies a cheptel by country code and number; validation rejects either being null or empty.
 */
using System.ComponentModel.DataAnnotations;

namespace TelraDex.Model.Requests
{
    public class CheptelListRequest
    {
        [Required]
        public string CodePays { get; set; }
        [Required]
        public string Numero { get; set; }
    }
}
