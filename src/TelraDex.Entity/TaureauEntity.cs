/*
 * Maps a Taureau tied to two Pays rows, one through PaysId and one through PaysUtilisationId.
 * Neither navigation has a ForeignKey attribute, so each finds its key by the
 * navigation-name-plus-Id convention.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class Taureau : Entity
    {
        /// <summary>
        /// Nullable, so an unset value stays distinct from false.
        /// </summary>
        public bool? Local { get; set; }

        public string Nom { get; set; }

        [Required]
        [MaxLength(18)]
        public string NumeroOfficiel { get; set; }

        [MaxLength(10)]
        public string NumeroTravail { get; set; }

        public virtual Pays Pays { get; set; }

        [Required]
        public string PaysId { get; set; }

        public virtual Pays PaysUtilisation { get; set; }

        [Required]
        public string PaysUtilisationId { get; set; }

        public string Race { get; set; }

    }
}
