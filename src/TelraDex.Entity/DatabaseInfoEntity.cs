/*
 * Stores an integer Version under a string key of up to 36 characters.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TelraDex.Entity
{
    public class _DatabaseInfo
    {
        [Key]
        [MaxLength(36)]
        public string Id { get; set; }
        public int Version { get; set; }
    }
}
