/*
 * Converts countries between entity and DTO in both directions. Each method copies the code,
 * label, Id, update date, default language Id and the six minimum and maximum length settings
 * field by field. The nested default language goes through the Langage mappers. A field added to
 * either class must be mapped in both methods here.
 */
using TelraDex.Dto;
using TelraDex.Service.Langage;

namespace TelraDex.Service.Pays
{
    public static class PaysServiceMapper
    {
        public static TelraDex.Dto.PaysDto ToPaysDto(this TelraDex.Entity.Pays pays)
        {
            // Null in gives null out, so callers can map optional navigation properties without
            // checking first.
            if (pays == null)
                return null;

            return new PaysDto()
            {
                Code = pays.Code,
                Libelle = pays.Libelle,
                LongMaxiNom = pays.LongMaxiNom,
                LongMaxiNumOff = pays.LongMaxiNumOff,
                LongMaxiNumTra = pays.LongMaxiNumTra,
                LongMiniNom = pays.LongMiniNom,
                LongMiniNumOff = pays.LongMiniNumOff,
                LongMiniNumTra = pays.LongMiniNumTra,
                Id = pays.Id,
                DateMaj = pays.DateMaj,
                LangageParDefautId = pays.LangageParDefautId,
                LangageParDefaut = pays.LangageParDefaut.ToLangageDto(),
            };
        }

        public static TelraDex.Entity.Pays ToPaysEntity(this PaysDto pays)
        {
            // The same null rule holds in the DTO-to-entity direction.
            if (pays == null)
                return null;

            return new TelraDex.Entity.Pays()
            {
                Code = pays.Code,
                Libelle = pays.Libelle,
                LongMaxiNom = pays.LongMaxiNom,
                LongMaxiNumOff = pays.LongMaxiNumOff,
                LongMaxiNumTra = pays.LongMaxiNumTra,
                LongMiniNom = pays.LongMiniNom,
                LongMiniNumOff = pays.LongMiniNumOff,
                LongMiniNumTra = pays.LongMiniNumTra,
                Id = pays.Id,
                DateMaj = pays.DateMaj,
                LangageParDefautId = pays.LangageParDefautId,
                LangageParDefaut = pays.LangageParDefaut.ToLangageEntity(),
            };
        }
    }
}
