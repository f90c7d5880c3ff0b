/*
 * Describes one media file tied to a cheptel and an animal. DateMedia, Libelle and NumeroOfficiel
 * all derive from the file name, using FullPath when it is non-empty and NomFichier otherwise,
 * then splitting the extension-less name on underscores: the first segment is a date in the shared
 * file-name format and the second an official number.
 */
using TelraDex.Common.Consts;
using TelraDex.Common.Enums;
using System;
using System.Globalization;
using System.IO;

namespace TelraDex.Dto
{
	public class MediaDto : EntityDto
	{
		#region Constructors

		public MediaDto()
		{
		}

		/// <summary>
		/// Stamps DateMaj with the local DateTime.Now at construction.
		/// </summary>
		public MediaDto(String nomFichier, String cheptelId, string codePaysAnimal, string numeroOfficielAnimal)
		{
			NomFichier = nomFichier;
			CheptelId = cheptelId;
			CodePaysAnimal = codePaysAnimal;
			NumeroOfficielAnimal = numeroOfficielAnimal;
			DateMaj = DateTime.Now;
		}

		#endregion

		#region Properties

		public CheptelDto Cheptel { get; set; }

		public String CheptelId { get; set; }

		public String CodePaysAnimal { get; set; }

		public DateTime? DateMedia
		{
			get
			{
				var nomFichier = System.IO.Path.GetFileNameWithoutExtension(String.IsNullOrEmpty(FullPath) ? NomFichier : FullPath);
				var fileParts = nomFichier?.Split('_');

				// fileParts is null only when FullPath is empty and NomFichier is null; a first
				// segment that does not match the format makes ParseExact throw FormatException.
				if (fileParts != null)
					return DateTime.ParseExact(fileParts[0], StaticValues.FileNameDateFormat, CultureInfo.InvariantCulture);

				return null;
			}
		}

		public Boolean Envoye { get; set; }

		public String FullPath { get; set; }

		public Boolean IsHeader { get; set; }

		public Boolean Selected { get; set; }

		public String Libelle
		{
			get
			{
				var nomFichier = Path.GetFileNameWithoutExtension(String.IsNullOrEmpty(FullPath) ? NomFichier : FullPath);
				var fileParts = nomFichier?.Split('_');

				var date = fileParts != null
					? DateTime.ParseExact(fileParts[0], StaticValues.FileNameDateFormat, CultureInfo.InvariantCulture).ToString("HH:mm:ss")
					: null;

				// With TriParAnimal set the label is just the time, e.g. "14:05:09"; otherwise " -
				// " and the second segment follow, as "14:05:09 - ABC", or "14:05:09 - " when the
				// name has no underscore.
				return date + (TriParAnimal ? "" : $" - {(fileParts?.Length > 1 ? fileParts[1] : null)}");
			}
		}

		public String NomFichier { get; set; }

		public String Note { get; set; }

		public String NumeroOfficiel
		{
			get
			{
				var nomFichier = Path.GetFileNameWithoutExtension(String.IsNullOrEmpty(FullPath) ? NomFichier : FullPath);
				var fileParts = nomFichier?.Split('_');

				return (fileParts?.Length > 1)
					? fileParts[1]
					: null;
			}
		}

		public String NumeroOfficielAnimal { get; set; }

		public Int32 PresentationType
		{
			get
			{
				// Maps IsHeader to MediaPresentationType: 1 for a header row, 2 for an item.
				return (IsHeader) ? MediaPresentationType.header : MediaPresentationType.item;
			}
		}

		public Char? Suppression { get; set; }

		public Boolean TriParAnimal { get; set; }

		public MediaType Type { get; set; }

		#endregion

	}
}
