/*
 * Maps an Animal row that belongs to one Cheptel and one Pays through required string keys. The
 * mother and father are stored as plain code, number and name columns rather than as links to
 * other Animal rows. The virtual collections list the HistoriqueVelage and Presence rows that
 * point back at it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class Animal : Entity
    {
        /// <summary>
        /// The attribute binds this navigation to CheptelId, so that string must match the Id of a
        /// Cheptel row.
        /// </summary>
        [ForeignKey("CheptelId")]
        public virtual Cheptel Cheptel { get; set; }
        [Required]
        public String CheptelId { get; set; }
        [MaxLength(2)]
        public String CodePaysMere { get; set; }
        [MaxLength(2)]
        public String CodePaysPere { get; set; }
        public DateTime? DateNaissance { get; set; }
        public virtual ICollection<HistoriqueVelage> HistoriqueVelages { get; set; }
        public String Nom { get; set; }
        public String NomMere { get; set; }
        public String NomPere { get; set; }
        [Required]
        [MaxLength(18)]
        public String NumeroOfficiel { get; set; }
        [MaxLength(18)]
        public String NumeroOfficielMere { get; set; }
        [MaxLength(18)]
        public String NumeroOfficielPere { get; set; }
        [MaxLength(10)]
        public String NumeroTravail { get; set; }
        [ForeignKey("PaysId")]
        public virtual Pays Pays { get; set; }
        [Required]
        public String PaysId { get; set; }
        public virtual ICollection<Presence> Presences { get; set; }
        public String Race { get; set; }
    }

}
