/*
 * Carries optional LoginEdel and PasswordEdel with a Datemaj that, as a non-nullable DateTime,
 * always passes Required.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace TelraDex.Model.Requests
{
    public class ModifUserEdelRequest
    {
        [Required]
        public DateTime Datemaj { get; set; }
        public string LoginEdel { get; set; }
        public string PasswordEdel { get; set; }
    }
}
