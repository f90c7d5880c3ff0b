/*
 * Maps a Langage with a required two-character Code. Pays rows reference it as their default, and
 * RefLibelleErreurNotif rows reference it through LangageId.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class Langage : Entity
    {
        [Required]
        [MaxLength(2)]
        public string Code { get; set; }

        public string Libelle { get; set; }

        // Navigation properties.
        public virtual ICollection<Pays> Pays { get; set; }
        public virtual ICollection<RefLibelleErreurNotif> RefLibelleErreurNotifs { get; set; }
    }
}
