/*
 * Adds account flags and a cheptel list to the inherited Login and Password, which stay required.
 */
using TelraDex.Model.Requests;
using System.Collections.Generic;

namespace TelraDex.Model
{
    public class CompteModel : ConnexionRequest
    {
        public bool isVersionLight { get; set; }
        public bool admin { get; set; }
        public List<CheptelModel> Cheptels { get; set; }
    }
}
