/*
 * Sends a login with a list of pairs, each holding an ancienCheptel and a nouveauCheptel;
 * validation requires the login and the list, but not the pairs' contents.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TelraDex.Model.Requests
{
    public class CheptelRequest
    {
        [Required]
        public string login { get; set; }
        [Required]
        public List<CheptelaModifier> cheptelsAModifier { get; set; }
    }

    public class CheptelaModifier
    {
        public CheptelModel ancienCheptel { get; set; }
        public CheptelModel nouveauCheptel { get; set; }
    }
}
