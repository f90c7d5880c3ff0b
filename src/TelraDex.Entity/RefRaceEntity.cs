/*
 * Reference row giving a short and a full label, of up to 50 and 100 characters, for an IdRace of
 * at most four characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class RefRace
    {
        [Required]
        [MaxLength(4)]
        public string IdRace { get; set; }

        [Required]
        [MaxLength(50)]
        public string LibelleCourt { get; set; }

        [Required]
        [MaxLength(100)]
        public string Libelle { get; set; }

        [Required]
        public DateTime DateMaj { get; set; }
    }
}
