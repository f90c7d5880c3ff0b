/*
 * Maps a Cheptel with a required Numero of up to twelve characters, tied to one Pays. Its virtual
 * collections gather the animals, user links, IA rows, HistoriqueVelage rows, media and Presence
 * rows that reference it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class Cheptel : Entity
    {

        /// <summary>
        /// Liste des « Animaux » associées à la donnée courante.
        /// </summary>
        public virtual ICollection<Animal> Animaux { get; set; }

        public virtual ICollection<CheptelUtilisateur> CheptelUtilisateurs { get; set; }

        /// <summary>
        /// Nullable, so an unset value stays distinct from an explicit false.
        /// </summary>
        public bool? Consentement { get; set; }

        public virtual ICollection<IA> HistoriqueIAs { get; set; }

        public virtual ICollection<HistoriqueVelage> HistoriqueVelages { get; set; }

        public virtual ICollection<Media> Medias { get; set; }

        [Required]
        [MaxLength(12)]
        public string Numero { get; set; }

        [ForeignKey("PaysId")]
        public virtual Pays Pays { get; set; }

        [Required]
        public string PaysId { get; set; }

        public virtual ICollection<Presence> Presences { get; set; }

        public DateTime? DateDernierAppelEdel { get; set; }
    }
}
