/*
 * Converts media records between entity and DTO, copying the scalar fields one for one and passing
 * the nested Cheptel through the Cheptel mapper extensions. In each direction a null input returns
 * null.
 */
using TelraDex.Entity;
using TelraDex.Dto;
using TelraDex.Service.Cheptel;

namespace TelraDex.Service.Media {
    public static class MediaServiceMapper {

		public static TelraDex.Dto.MediaDto ToMediaDto(this TelraDex.Entity.Media media)
		{
			if(media == null)
				return null;
			return new MediaDto {
				Envoye = media.Envoye,
				NomFichier = media.NomFichier,
				Note = media.Note,
				Suppression = media.Suppression,

				Id = media.Id,
				Cheptel = media.Cheptel.ToCheptelDto(),
				CheptelId = media.CheptelId,
				DateMaj = media.DateMaj,
				NumeroOfficielAnimal = media.NumeroOfficielAnimal,
				CodePaysAnimal = media.CodePaysAnimal,
			};
		}
		public static TelraDex.Entity.Media ToMediaEntity(this TelraDex.Dto.MediaDto media) {
            if(media == null)
                return null;
            return new TelraDex.Entity.Media {
                NomFichier = media.NomFichier,
                Envoye = media.Envoye,
                Note = media.Note,
                Suppression = media.Suppression,

                Id = media.Id,
                Cheptel = media.Cheptel.ToCheptelEntity(),
                CheptelId = media.CheptelId,
                DateMaj = media.DateMaj,
                NumeroOfficielAnimal = media.NumeroOfficielAnimal,
                CodePaysAnimal = media.CodePaysAnimal,
            };
        }
}
}
