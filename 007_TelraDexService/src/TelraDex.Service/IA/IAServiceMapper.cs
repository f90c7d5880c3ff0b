using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using Microsoft.Extensions.Logging;

namespace TelraDex.Service.IA
{
    public static class IAServiceMapper
    {
        public static TelraDex.Entity.IA ToIAEntity(this IADto ia)
        {
            if (ia == null)
            {
                return null;
            }

            return new TelraDex.Entity.IA
            {
                CodePaysAnimal = ia.CodePaysAnimal,
                NumeroOfficielAnimal = ia.NumeroOfficielAnimal,
                NomAnimal = ia.NomAnimal,
                NomTaureau = ia.NomTaureau,
                NumeroTravailAnimal = ia.NumeroTravailAnimal,
                CodePaysTaureau = ia.CodePaysTaureau,
                NumeroOfficielTaureau = ia.NumeroOfficielTaureau,
                CheptelId = ia.CheptelId,
                CodeErreur = ia.CodeErreur,
                PaysErreurId = ia.PaysErreurId,
                CodeEtat = ia.CodeEtat,
                CodeSexage = ia.CodeSexage,
                Commentaire = ia.Commentaire,
                DateIA = ia.DateIA,
                DateNotification = ia.DateNotification,
                Id = ia.Id,
                DateMaj = ia.DateMaj,
                Note = ia.Note,
                DateDeport = ia.DateDeport,
                NumSeqDeport = ia.NumSeqDeport,
            };
        }
    }
}
