/*
 * Pairs a cheptel with dateDebut and dateFin; only the cheptel can fail Required, because both
 * dates are non-nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TelraDex.Model.Requests
{
    public class TousMediaRequest
    {
        [Required]
        public CheptelListRequest cheptel { get; set; }
        [Required]
        public DateTime dateDebut { get; set; }
        [Required]
        public DateTime dateFin { get; set; }
    }
}
