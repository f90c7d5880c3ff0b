using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    /// <summary>
    /// The nullable Long* limits impose no bound when null. Official numbers still cannot exceed
    /// the 18-character columns in Animal, IA and Taureau.
    /// </summary>
    public class Pays : Entity
    {
        public virtual ICollection<Animal> Animaux { get; set; }
        public virtual ICollection<Cheptel> Cheptels { get; set; }

        [Required]
        [MaxLength(2)]
        public string Code { get; set; }

        [ForeignKey("LangageParDefautId")]
        public virtual Langage LangageParDefaut { get; set; }

        /// <summary>
        /// Every country must name a default Langage.
        /// </summary>
        [Required]
        public string LangageParDefautId { get; set; }

        public string Libelle { get; set; }

        /// <summary>
        /// Maximum length on animal's name.
        /// </summary>
        public short? LongMaxiNom { get; set; }

        /// <summary>
        /// Maximum length on Taurus and Animal official numbers.
        /// </summary>
        public short? LongMaxiNumOff { get; set; }

        /// <summary>
        /// Maximum length on Taurus and Animal reference numbers.
        /// </summary>
        public short? LongMaxiNumTra { get; set; }

        /// <summary>
        /// Minimum length on animal's name.
        /// </summary>
        public short? LongMiniNom { get; set; }

        /// <summary>
        /// Minimum length on Taurus and Animal official numbers.
        /// </summary>
        public short? LongMiniNumOff { get; set; }

        /// <summary>
        /// Minimum length on Taurus and Animal reference numbers.
        /// </summary>
        public short? LongMiniNumTra { get; set; }
        /// <summary>
        /// Two collections of Taureau, one for the country of origin and one for the country of
        /// use. They match Taureau.Pays and Taureau.PaysUtilisation.
        /// </summary>
        public virtual ICollection<Taureau> PaysTaureaux { get; set; }

        public virtual ICollection<Taureau> PaysUtilisationTaureaux { get; set; }

        public virtual ICollection<RefErreurNotif> RefErreurNotifs { get; set; }


        public virtual ICollection<RefLienOrganisme> RefLienOrganismes { get; set; }

        /// <summary>
        /// Displays the two-character Code. Returns null if Code is not set.
        /// </summary>
        public override string ToString()
        {
            return Code;
        }
    }


}
