using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    /// <summary>
    /// Référentiel fixe de données. Contient la tradution des codes d'erreurs.
    /// </summary>
    public class RefLibelleErreurNotif
    {
        /// <summary>
        /// Langue vers laquelle la description est traduite (Français, Anglais, etc.)
        /// </summary>
        [ForeignKey("LangageId")]
        public virtual Langage Langage { get; set; }

        /// <summary>
        /// A label always names its Langage.
        /// </summary>
        [Required]
        public string LangageId { get; set; }

        public string Libelle { get; set; }

        /// <summary>
        /// These two values together point to RefErreurNotif's Code and PaysId. Neither is
        /// required, so a label can exist without a parent.
        /// </summary>
        public string CodeRefErreurNotif { get; set; }
        public string PaysIdRefErreurNotif { get; set; }

        public virtual RefErreurNotif RefErreurNotif { get; set; }

        [Required]
        public DateTime DateMaj { get; set; }
    }
}
