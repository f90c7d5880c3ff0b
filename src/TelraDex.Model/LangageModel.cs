/*
 * Holds a language code alongside its Libelle text.
 */
namespace TelraDex.Model
{
    public class LangageModel
    {
        public string Code { get; set; }
        public string Libelle { get; set; }
    }
}
