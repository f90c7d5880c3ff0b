/*
 * Holds a country code alongside its Libelle text.
 */
namespace TelraDex.Model
{
    public class PaysModel
    {
        public string Code { get; set; }
        public string Libelle { get; set; }
    }
}
