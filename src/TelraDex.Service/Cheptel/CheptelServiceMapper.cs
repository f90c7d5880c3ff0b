namespace TelraDex.Service.Cheptel
{
    using System;

    using TelraDex.Service.Pays;

    /// <summary>
    /// The cheptel service mapper.
    /// </summary>
    public static class CheptelServiceMapper
    {
        /// <summary>
        /// The to cheptel dto.
        /// </summary>
        /// <param name="cheptel">
        /// The cheptel.
        /// </param>
        /// <param name="excludedTypes">
        /// The excluded types.
        /// </param>
        /// <returns>
        /// The <see cref="Dto.CheptelDto"/>.
        /// </returns>
        public static Dto.CheptelDto ToCheptelDto(this Entity.Cheptel cheptel, params Type[] excludedTypes)
        {
            if (cheptel == null)
            {
                return null;
            }

            // Pays goes through excludedTypes.HasType. Callers pass typeof(PaysDto) when Pays was
            // not loaded.
            return new Dto.CheptelDto
            {
                Numero = cheptel.Numero,
                PaysId = cheptel.PaysId,
                Pays = excludedTypes.HasType(() => cheptel.Pays.ToPaysDto()),
                Id = cheptel.Id,
                DateMaj = cheptel.DateMaj,
                Consentement = cheptel.Consentement,
                DateDernierAppelEdel = cheptel.DateDernierAppelEdel
            };
        }

        /// <summary>
        /// The to cheptel entity.
        /// </summary>
        /// <param name="cheptel">
        /// The cheptel.
        /// </param>
        /// <returns>
        /// The <see cref="Entity.Cheptel"/>.
        /// </returns>
        public static Entity.Cheptel ToCheptelEntity(this Dto.CheptelDto cheptel)
        {
            if (cheptel == null)
            {
                return null;
            }

            // DateDernierAppelEdel is not copied, so the entity keeps its default.
            // SaveDateAppelEdel writes that field separately.
            return new Entity.Cheptel
            {
                Numero = cheptel.Numero,
                PaysId = cheptel.PaysId,
                Pays =  cheptel.Pays?.ToPaysEntity(),
                Id = cheptel.Id,
                DateMaj = cheptel.DateMaj,
                Consentement = cheptel.Consentement
            };
        }
    }
}
