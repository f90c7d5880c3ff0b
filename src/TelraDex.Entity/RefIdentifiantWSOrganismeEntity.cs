/*
 * Holds a Login and MotDePasse, each up to 30 characters, for a CodeOrganisme of up to five
 * characters, plus DateMaj. Every field is required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class RefIdentifiantWSOrganisme
    {
        [Required]
        [MaxLength(30)]
        public string Login { get; set; }

        [Required]
        [MaxLength(30)]
        public string MotDePasse { get; set; }

        [Required]
        [MaxLength(5)]
        public string CodeOrganisme { get; set; }

        [Required]
        public DateTime DateMaj { get; set; }
    }
}
