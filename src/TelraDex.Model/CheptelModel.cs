/*
 * Pairs a country code with a number to identify a cheptel.
 */
namespace TelraDex.Model
{
    public class CheptelModel
    {
        public string CodePays { get; set; }
        public string Numero { get; set; }
    }
}
