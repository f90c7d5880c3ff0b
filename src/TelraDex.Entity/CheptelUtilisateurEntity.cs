/*
 * Links a Cheptel to a Utilisateur through the two string keys, with each navigation matched to
 * its key by name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class CheptelUtilisateur
    {
        public virtual Cheptel Cheptel { get; set; }

        public string CheptelId { get; set; }
        public virtual Utilisateur Utilisateur { get; set; }
        public string UtilisateurId { get; set; }
    }
}
