/*
 * Links a Taureau to a Cheptel through IdTaureau and IdCheptel, each bound by a ForeignKey
 * attribute, with a required IsFavori flag and DateMaj.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace TelraDex.Entity
{
    public class TaureauCheptel
    {
        [Required]
        public DateTime DateMaj { get; set; }

        [ForeignKey("IdTaureau")]
        public virtual Taureau Taureau { get; set; }

        [Required]
        public String IdTaureau { get; set; }

        [ForeignKey("IdCheptel")]
        public virtual Cheptel Cheptel { get; set; }

        [Required]
        public String IdCheptel { get; set; }

        /// <summary>
        /// A non-nullable bool, so a new link defaults to false.
        /// </summary>
        [Required]
        public bool IsFavori { get; set; }
    }
}
