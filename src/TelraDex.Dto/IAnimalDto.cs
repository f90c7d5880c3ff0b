/*
 * Contract for objects exposing an animal's Nom, NumeroOfficiel and NumeroTravail as settable
 * strings.
 */
namespace TelraDex.Dto
{
	public interface IAnimalDto
	{
		string Nom { get; set; }
		string NumeroOfficiel { get; set; }
		string NumeroTravail { get; set; }
	}
}
