/*
 * Converts language records between entity and DTO by copying Code, Libelle, Id and DateMaj in
 * both directions; a null input gives null back.
 */
using TelraDex.Entity;
using TelraDex.Dto;
using TelraDex.Service.Cheptel;

namespace TelraDex.Service.Langage {
    public static class LangageServiceMapper {

		public static LangageDto ToLangageDto(this Entity.Langage langage)
		{
			if(langage == null)
				return null;
			return new LangageDto {
				Code = langage.Code,
				Libelle = langage.Libelle,

				Id = langage.Id,
				DateMaj = langage.DateMaj,
			};
		}
		/// <summary>
		/// Builds a new entity object from the DTO values, keeping the DTO's Id and DateMaj.
		/// </summary>
		public static Entity.Langage ToLangageEntity(this LangageDto langage) {
            if(langage == null)
                return null;
            return new Entity.Langage {
                Code = langage.Code,
                Libelle = langage.Libelle,

                Id = langage.Id,
                DateMaj = langage.DateMaj,
            };
        }
}
}
