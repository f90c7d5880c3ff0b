/*
 * Error-code reference rows, each scoped to one Pays through the required PaysId. A row groups its
 * labels in RefLibelleErreurNotifs, and its IAs collection lists the IA rows whose Erreur
 * navigation points to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    /// <summary>
    /// Référentiel fixe de données. Contient la description des codes d'erreurs.
    /// </summary>
    public class RefErreurNotif
    {
        [Required]
        [MaxLength(155)]
        public string Code { get; set; }

        [ForeignKey("PaysId")]
        public virtual Pays Pays { get; set; }

        [Required]
        public string PaysId { get; set; }

        public virtual ICollection<RefLibelleErreurNotif> RefLibelleErreurNotifs { get; set; }

        public virtual ICollection<IA> IAs { get; set; }

        [Required]
        public DateTime DateMaj { get; set; }
    }
}
