/*
 * Records a DateVelage for one Animal within one Cheptel. Both keys are required and bound to
 * their navigations by ForeignKey, and the date is non-nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class HistoriqueVelage : Entity
    {
        [ForeignKey("AnimalId")]
        public virtual Animal Animal { get; set; }

        [Required]
        public String AnimalId { get; set; }

        [ForeignKey("CheptelId")]
        public virtual Cheptel Cheptel { get; set; }

        [Required]
        public String CheptelId { get; set; }

        [Required]
        public DateTime DateVelage { get; set; }

    }
}
