/*
 * Maps a Utilisateur identified by a required Login of up to 191 characters and linked to cheptels
 * through CheptelUtilisateur rows. It also holds non-nullable isVersionLight and admin flags,
 * LoginEdel and MdpEdel, and an optional DateSuppression.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class Utilisateur : Entity
    {
        public virtual ICollection<CheptelUtilisateur> CheptelUtilisateurs { get; set; }

        [Required]
        [MaxLength(191)]
        public string Login { get; set; }
        public bool isVersionLight { get; set; }

        public string LoginEdel { get; set; }

        public string MdpEdel { get; set; }

        public bool admin { get; set; }

        public DateTime? DateSuppression { get; set; }
    }
}
