/*
 * Describes a file, named by NomFichier, attached to a Cheptel and optionally to one animal given
 * by country code and official number.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class Media : Entity
    {
        [ForeignKey("CheptelId")]
        public virtual Cheptel Cheptel { get; set; }
        [Required]
        public string CheptelId { get; set; }

        [MaxLength(2)]
        public string CodePaysAnimal { get; set; }

        /// <summary>
        /// Being a non-nullable bool, Envoye is always stored, and a new instance starts at false.
        /// </summary>
        [Required]
        public bool Envoye { get; set; }

        [Required]
        [MaxLength(191)]
        public string NomFichier { get; set; }

        public string Note { get; set; }

        [MaxLength(18)]
        public string NumeroOfficielAnimal { get; set; }

        public char? Suppression { get; set; }
    }
}
