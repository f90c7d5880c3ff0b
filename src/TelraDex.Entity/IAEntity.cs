/*
 * Maps an IA row kept per Cheptel. The animal and Taureau are held as plain country code, official
 * number and name columns rather than links. The state and sexage codes are resolved against the
 * RefEtatNotif and RefSexage tables by their Code keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class IA : Entity
    {
        [ForeignKey("CheptelId")]
        public virtual Cheptel Cheptel { get; set; }

        [Required]
        public string CheptelId { get; set; }

        public string CodeErreur { get; set; }

        public string CodeEtat { get; set; }

        [Required]
        [MaxLength(2)]
        public string CodePaysAnimal { get; set; }

        [Required]
        [MaxLength(2)]
        public string CodePaysTaureau { get; set; }

        public string CodeSexage { get; set; }

        public string Commentaire { get; set; }

        [Required]
        public DateTime DateIA { get; set; }

        public DateTime? DateNotification { get; set; }

        public virtual RefErreurNotif Erreur { get; set; }

        /// <summary>
        /// CodeEtat is a nullable string, so the link to RefEtatNotif is optional and is absent
        /// while CodeEtat is null.
        /// </summary>
        [ForeignKey("CodeEtat")]
        public virtual RefEtatNotif Etat { get; set; }

		/// <summary>
		/// Same pattern as Etat: CodeSexage must match the Code key of a RefSexage row or stay
		/// null.
		/// </summary>
		[ForeignKey("CodeSexage")]
		public virtual RefSexage Sexage { get; set; }

		public string NomAnimal { get; set; }

        public string NomTaureau { get; set; }

        /// <summary>
        /// A non-nullable int, so the column is never null and a new instance starts at 0.
        /// </summary>
        public int Note { get; set; }

        [Required]
        [MaxLength(18)]
        public string NumeroOfficielAnimal { get; set; }

        [Required]
        [MaxLength(18)]
        public string NumeroOfficielTaureau { get; set; }

        [MaxLength(10)]
        public string NumeroTravailAnimal { get; set; }

        public string PaysErreurId { get; set; }

        public DateTime? DateDeport { get; set; }

        public long? NumSeqDeport { get; set; }
    }
}
