/*
 * Holds the shared data of an IA notification record: cheptel, animal and taureau identifiers,
 * dates, state, error and sexage references, and deport sequencing. IACustomDto extends it with
 * two race strings and builds itself from any IAAbstractDto through the protected copy
 * constructor, so a record of any subtype can be turned into an IACustomDto.
 */
using TelraDex.Common.Enums;
using TelraDex.Resources;
using System;

namespace TelraDex.Dto
{
	public abstract class IAAbstractDto : EntityDto
	{
		protected IAAbstractDto() { }
		/// <summary>
		/// Shallow copy: reference fields such as Cheptel, Erreur, Etat and Sexage end up shared
		/// with other, not cloned. Id and DateMaj inherited from EntityDto are not copied, so the
		/// new object starts with a null Id and DateTime.MinValue. A null other throws
		/// NullReferenceException on the first read.
		/// </summary>
		protected IAAbstractDto(IAAbstractDto other)
		{
			Cheptel = other.Cheptel;
			CheptelId = other.CheptelId;
			CodeErreur = other.CodeErreur;
			CodeEtat = other.CodeEtat;
			CodePaysAnimal = other.CodePaysAnimal;
			CodePaysTaureau = other.CodePaysTaureau;
			CodeSexage = other.CodeSexage;
			Commentaire = other.Commentaire;
			DateIA = other.DateIA;
			DateNotification = other.DateNotification;
			Erreur = other.Erreur;
			Etat = other.Etat;
			NomAnimal = other.NomAnimal;
			NomTaureau = other.NomTaureau;
			Note = other.Note;
			NumeroOfficielAnimal = other.NumeroOfficielAnimal;
			NumeroOfficielTaureau = other.NumeroOfficielTaureau;
			NumeroTravailAnimal = other.NumeroTravailAnimal;
			PaysErreurId = other.PaysErreurId;
			Sexage = other.Sexage;
			DateDeport = other.DateDeport;
			NumSeqDeport = other.NumSeqDeport;
		}

		public CheptelDto Cheptel { get; set; }
		public String CheptelId { get; set; }
		public String CodeErreur { get; set; }
		public String CodeEtat { get; set; }
		public String CodePaysAnimal { get; set; }
		public String CodePaysTaureau { get; set; }
		public String CodeSexage { get; set; }
		public String Commentaire { get; set; }
		public DateTime DateIA { get; set; }
		public DateTime? DateNotification { get; set; }
		public RefErreurNotifDto Erreur { get; set; }
		public RefEtatNotifDto Etat { get; set; }
		public String NomAnimal { get; set; }
		public String NomTaureau { get; set; }
		public Int32 Note { get; set; }
		public String NumeroOfficielAnimal { get; set; }
		public String NumeroOfficielTaureau { get; set; }
		public String NumeroTravailAnimal { get; set; }
		public String PaysErreurId { get; set; }
		public RefSexageDto Sexage { get; set; }
		public DateTime? DateDeport { get; set; }
		public Int64? NumSeqDeport { get; set; }
	}

	public class IACustomDto : IAAbstractDto
	{
		/// <summary>
		/// Runs the base copy first, then stores raceF as RaceFemelle and raceT as RaceTaureau.
		/// </summary>
		public IACustomDto(IAAbstractDto other, string raceF, string raceT) : base(other)
		{
			RaceFemelle = raceF;
			RaceTaureau = raceT;
		}

		public IACustomDto()
		{
		}

		public String RaceFemelle { get; set; }
		public String RaceTaureau { get; set; }
	}
}
