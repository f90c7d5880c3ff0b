/*
 * Associates a NumeroCheptel and NumeroDepartement with a CodeOrganisme within one country.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class RefLienOrganisme
    {
        /// <summary>
        /// The attribute makes CodePays the foreign key, so its value must match the Id of a Pays
        /// row, not that row's Code property.
        /// </summary>
        [ForeignKey("CodePays")]
        public virtual Pays Pays { get; set; }

        [Required]
        [MaxLength(3)]
        public string CodePays { get; set; }

        [Required]
        [MaxLength(12)]
        public string NumeroCheptel { get; set; }

        [Required]
        [MaxLength (3)]
        public string NumeroDepartement { get; set; }

        [Required]
        [MaxLength(5)]
        public string CodeOrganisme { get; set; }

        [Required]
        public DateTime DateMaj { get; set; }
    }
}
