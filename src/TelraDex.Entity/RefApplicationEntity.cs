/*
 * Stores Code and Valeur pairs of up to 30 and 100 characters. Each row carries its own string Id
 * and DateMaj, declared here rather than inherited from Entity.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TelraDex.Entity
{
    /// <summary>
    /// Référentiel pour initialiser un certain nombre de paramètres.
    /// </summary>
    public class RefApplication
    {
        [Key]
        [MaxLength(36)]
        public string Id { get; set; }

        [Required]
        [MaxLength(30)]
        public string Code { get; set; }

        [Required]
        [MaxLength(100)]
        public string Valeur { get; set; }

        [Required]
        public DateTime DateMaj { get; set; }
    }
}
