/*
 * Converts between the IA entity and IADto through extension methods. ToIADto copies the listed
 * scalar, code and id fields, and maps the Cheptel, Erreur, Etat and Sexage navigations through
 * their own mappers under excludedTypes.HasType. ToIAEntity copies the same fields back but sets
 * no navigation. The entity is written as TelraDex.Entity.IA because, inside namespace
 * TelraDex.Service.IA, the bare name IA resolves to that namespace rather than to the type.
 */
using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using Microsoft.Extensions.Logging;
using System;
using TelraDex.Service.Cheptel;
using TelraDex.Service.RefErreurNotif;
using TelraDex.Service.RefEtatNotif;
using TelraDex.Service.RefSexage;

namespace TelraDex.Service.IA
{
    public static class IAServiceMapper
    {
        /// <summary>
        /// A null entity gives null. Cheptel and Erreur are built with lambdas that pass their
        /// argument on to the nested mapper. Etat and Sexage use parameterless lambdas, so their
        /// mappers are called without that argument.
        /// </summary>
        public static IADto ToIADto(this TelraDex.Entity.IA ia, params Type[] excludedTypes)
        {
            if (ia == null)
            {
                return null;
            }

            return new IADto
            {
                CodePaysAnimal = ia.CodePaysAnimal,
                NumeroOfficielAnimal = ia.NumeroOfficielAnimal,
                NomAnimal = ia.NomAnimal,
                NomTaureau = ia.NomTaureau,
                NumeroTravailAnimal = ia.NumeroTravailAnimal,
                CodePaysTaureau = ia.CodePaysTaureau,
                NumeroOfficielTaureau = ia.NumeroOfficielTaureau,
                Cheptel = excludedTypes.HasType(e => ia.Cheptel.ToCheptelDto(e)),
                CheptelId = ia.CheptelId,
                CodeErreur = ia.CodeErreur,
                Erreur = excludedTypes.HasType(e => ia.Erreur.ToRefErreurNotifDto(e)),
                PaysErreurId = ia.PaysErreurId,
                CodeEtat = ia.CodeEtat,
                Etat = excludedTypes.HasType(() => ia.Etat.ToRefEtatNotifDto()),
                CodeSexage = ia.CodeSexage,
                Sexage = excludedTypes.HasType(() => ia.Sexage.ToRefSexageDto()),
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

        /// <summary>
        /// A null DTO gives null. The DTO's Cheptel, Erreur, Etat and Sexage objects are never
        /// read. The entity keeps only the matching id and code fields, such as CheptelId,
        /// PaysErreurId, CodeErreur, CodeEtat and CodeSexage.
        /// </summary>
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
