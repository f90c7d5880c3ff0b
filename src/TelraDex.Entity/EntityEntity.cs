using System;
using System.ComponentModel.DataAnnotations;

namespace TelraDex.Entity
{
    /// <summary>
    /// Entité de base pour l'ensemble des entités du projet. Apporte une clef primaire et un suivi des mises à jour.
    /// </summary>
    public abstract class Entity
    {
        /// <summary>
        /// Required on every derived entity. The 36-character Id fits a Guid in hyphenated text
        /// form: 32 hex digits plus 4 hyphens.
        /// </summary>
        [Required]
        public DateTime DateMaj { get; set; }

        /// <summary>
        /// Clef primaire pour l'entité. En String (Guid) afin de pouvoir les générer côté app, et ne pas devoir passer par un système d'auto increment (Long, Int, etc.) qui pose problème pour les premiers inserts offline.
        /// </summary>
        [Key]
        [MaxLength(36)]
        public string Id { get; set; }

    }
}
