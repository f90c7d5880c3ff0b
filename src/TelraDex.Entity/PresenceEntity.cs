/*
 * Places an Animal in a Cheptel from a required DateEntree to an optional DateSortie. Neither key
 * is marked Required, so both foreign key columns may be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class Presence
    {
        [ForeignKey("AnimalId")]
        public virtual Animal Animal { get; set; }
        public String AnimalId { get; set; }
        [ForeignKey("CheptelId")]
        public virtual Cheptel Cheptel { get; set; }
        public String CheptelId { get; set; }
        public DateTime DateEntree { get; set; }
        public DateTime? DateSortie { get; set; }
    }
}
