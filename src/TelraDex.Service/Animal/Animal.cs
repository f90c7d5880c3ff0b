/*
 * Turns positional CSV inventory rows into Cheptel, Animal and Presence entities, maps Animal
 * entities to and from AnimalDto, and declares the animal service contract. Each Csv…Mapping binds
 * CSV columns to a row class by position. The animal and presence mappings run their cheptel and
 * country columns through CodeIdConverter built from the dictionaries they are given. Each row
 * class then builds the stored entity, stamped with an update date the caller supplies. Presence
 * rows depend on the other two: GetEntityAsync yields a presence only when its holder cheptel and
 * its animal can already be found, so cheptels and animals have to be loaded first.
 */
using System;
using System.Collections.Generic;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Service.Cheptel;
using TelraDex.Service.Pays;
using TelraDex.Service.Presence;
using TelraDex.Service.HistoriqueVelages;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;
using TelraDex.Db;
using System.Linq.Expressions;
using TinyCsvParser;
using TinyCsvParser.Mapping;

namespace TelraDex.Service.Animal
{
    class CsvCheptelInventaireMapping : CsvMapping<CheptelInventaire>
    {
        public CsvCheptelInventaireMapping(Dictionary<string, string> cheptelDictionary) : base()
        {
            // The index goes up after each MapProperty call, so call order is column order: Numero
            // is column 0, TypeVSE 1 and CodeVSE 2. Moving a line changes which column a property
            // reads.
            int index = 0;

            MapProperty(index++, x => x.Numero);
            MapProperty(index++, x => x.TypeVSE);
            MapProperty(index++, x => x.CodeVSE);
        }
    }

    class CheptelInventaire
    {
        public string CodeVSE { get; set; }
        public string Numero { get; set; }
        public string PaysId { get; set; }
        public string TypeVSE { get; set; }

        /// <summary>
        /// Builds the Cheptel from Numero and PaysId only, with dateMaj as its update date; TypeVSE
        /// and CodeVSE are read from the file but not carried over.
        /// </summary>
        public Entity.Cheptel GetEntity(DateTime dateMaj)
        {
            return new Entity.Cheptel
            {
                DateMaj = dateMaj,
                Numero = Numero,
                PaysId = PaysId,
            };
        }
    }

    class CsvAnimalInventaireMapping : CsvMapping<AnimalInventaire>
    {
        /// <summary>
        /// Fourteen columns, 0 to 13, in call order: TypeVSE, CodeVSE, CheptelId, PaysId,
        /// NumeroOfficiel, Sexe, Race, DateNaissance, NumeroTravail, Nom, then country and official
        /// number of the mother, then of the father.
        /// </summary>
        public CsvAnimalInventaireMapping(Dictionary<string, string> paysDictionary, Dictionary<string, string> cheptelDictionary) : base()
        {
            int index = 0;

            MapProperty(index++, x => x.TypeVSE);
            MapProperty(index++, x => x.CodeVSE);

            // The cheptel and country columns pass through a CodeIdConverter built from the
            // matching dictionary. The parents' country codes are mapped as plain text.
            MapProperty(index++, x => x.CheptelId, new CodeIdConverter(cheptelDictionary));
            MapProperty(index++, x => x.PaysId, new CodeIdConverter(paysDictionary));
            MapProperty(index++, x => x.NumeroOfficiel);
            MapProperty(index++, x => x.Sexe);
            MapProperty(index++, x => x.Race);

            // Parsed with the exact format "ddMMyyyy", so "05032019" reads as 5 March 2019.
            MapProperty(index++, x => x.DateNaissance, new DateConverter("ddMMyyyy"));

            MapProperty(index++, x => x.NumeroTravail);
            MapProperty(index++, x => x.Nom);

            MapProperty(index++, x => x.CodePaysMere);
            MapProperty(index++, x => x.NumeroOfficielMere);

            MapProperty(index++, x => x.CodePaysPere);
            MapProperty(index++, x => x.NumeroOfficielPere);
        }
    }

    class AnimalInventaire
    {
        public string CheptelId { get; set; }
        public string CodeVSE { get; set; }
        public DateTime DateNaissance { get; set; }
        public string Nom { get; set; }
        public string NumeroOfficiel { get; set; }
        public string NumeroOfficielMere { get; set; }
        public string NumeroOfficielPere { get; set; }
        public string NumeroTravail { get; set; }
        public string PaysId { get; set; }
        public string CodePaysMere { get; set; }
        public string CodePaysPere { get; set; }
        public string Race { get; set; }
        public string Sexe { get; set; }
        public string TypeVSE { get; set; }

        /// <summary>
        /// Trims the name, working number and the animal's and parents' official numbers; Trim on a
        /// null value throws, so those fields must have been set. Country codes and Race are copied
        /// untrimmed, and Sexe, TypeVSE and CodeVSE are dropped.
        /// </summary>
        public Entity.Animal GetEntity(DateTime dateMaj)
        {
            return new Entity.Animal
            {
                CheptelId = CheptelId,
                DateMaj = dateMaj,
                DateNaissance = DateNaissance,
                Nom = Nom.Trim(),
                NumeroOfficiel = NumeroOfficiel.Trim(),
                NumeroOfficielMere = NumeroOfficielMere.Trim(),
                NumeroOfficielPere = NumeroOfficielPere.Trim(),
                NumeroTravail = NumeroTravail.Trim(),
                PaysId = PaysId,
                CodePaysMere = CodePaysMere,
                CodePaysPere = CodePaysPere,
                Race = Race,
            };
        }
    }

    class CsvPresenceInventaireMapping : CsvMapping<PresenceInventaire>
    {
        public CsvPresenceInventaireMapping(Dictionary<string, string> paysDictionary, Dictionary<string, string> cheptelDictionary) : base()
        {
            int index = 0;

            MapProperty(index++, x => x.TypeVSE);
            MapProperty(index++, x => x.CodeVSE);

            MapProperty(index++, x => x.CheptelId, new CodeIdConverter(cheptelDictionary));

            MapProperty(index++, x => x.PaysId, new CodeIdConverter(paysDictionary));
            MapProperty(index++, x => x.NumeroOfficiel);

            // The holder's country goes through the country dictionary, while the holder's herd
            // number stays raw. This pair, not CheptelId, is what GetEntityAsync uses to find the
            // cheptel.
            MapProperty(index++, x => x.PaysCheptelDetenteurId, new CodeIdConverter(paysDictionary));
            MapProperty(index++, x => x.NumeroCheptelDetenteur);

            MapProperty(index++, x => x.DateEntree, new DateConverter("ddMMyyyy"));
            // DateSortie is nullable and uses NullDateConverter, so a row without an exit date can
            // still map. DateEntree uses the plain DateConverter.
            MapProperty(index++, x => x.DateSortie, new NullDateConverter("ddMMyyyy"));
        }
    }

    class PresenceInventaire
    {
        public string CheptelId { get; set; }
        public string CodeVSE { get; set; }
        public DateTime DateEntree { get; set; }
        public DateTime? DateSortie { get; set; }
        public string NumeroCheptelDetenteur { get; set; }
        public string NumeroOfficiel { get; set; }
        public string PaysId { get; set; }
        public string PaysCheptelDetenteurId { get; set; }
        public string TypeVSE { get; set; }

        /// <summary>
        /// Returns null when either side is missing, and callers have to skip those rows. It first
        /// finds the holder cheptel by (PaysCheptelDetenteurId, NumeroCheptelDetenteur), then the
        /// animal by (PaysId, NumeroOfficiel).
        /// </summary>
        public async Task<Entity.Presence> GetEntityAsync(TelraDexContext db, List<Entity.Animal> animauxAjoutes)
        {
            Entity.Cheptel cheptel;

            // Each lookup is an AnyAsync check followed by a second query that fetches the row, so
            // it takes two database round trips.
            if (await db.Cheptels.AnyAsync(c => c.PaysId == PaysCheptelDetenteurId && c.Numero == NumeroCheptelDetenteur))
            {
                cheptel = await db.Cheptels.Where(c => c.PaysId == PaysCheptelDetenteurId && c.Numero == NumeroCheptelDetenteur).FirstAsync();
            }
            else
            {
                return null;
            }
            Entity.Animal animal = null;
            if (await db.Animaux.AnyAsync(a => a.PaysId == PaysId && a.NumeroOfficiel == NumeroOfficiel))
            {
                animal = await db.Animaux.Where(a => a.PaysId == PaysId && a.NumeroOfficiel == NumeroOfficiel).FirstOrDefaultAsync();
            }
            else if (animauxAjoutes != null && animauxAjoutes.Any(a => a.PaysId == PaysId && a.NumeroOfficiel == NumeroOfficiel))
            {
                animal = animauxAjoutes.Where(a => a.PaysId == PaysId && a.NumeroOfficiel == NumeroOfficiel).First();
            }
            else
            {
                return null;
            }

            // Both the Animal reference and AnimalId are set. For an animal taken from
            // animauxAjoutes, the reference is what links the presence to it.
            return new Entity.Presence
            {
                Animal = animal,
                AnimalId = animal.Id,
                Cheptel = cheptel,
                CheptelId = cheptel.Id,
                DateEntree = DateEntree,
                DateSortie = DateSortie
            };
        }
    }

    /// <summary>
    /// Static extension methods that copy fields between Animal entities and AnimalDto.
    /// </summary>
    public static class AnimalServiceMapper
    {
        /// <summary>
        /// A null animal gives null. excludedTypes is handed to HasType for Cheptel and Pays and
        /// forwarded to the presence and calving-history mappers. A null Presences or
        /// HistoriqueVelages collection stays null in the DTO rather than becoming an empty list.
        /// </summary>
        public static AnimalDto ToAnimalDto(this Entity.Animal animal, params Type[] excludedTypes)
        {
            if(animal == null)
            {
                return null;
            }
            return new AnimalDto()
            {
                DateNaissance = animal.DateNaissance,
                Nom = animal.Nom,
                NumeroOfficiel = animal.NumeroOfficiel,
                NumeroTravail = animal.NumeroTravail,
                Race = animal.Race,
                Id = animal.Id,
                Cheptel = excludedTypes.HasType(e => animal.Cheptel.ToCheptelDto(e)),
                CheptelId = animal.CheptelId,
                Pays = excludedTypes.HasType(() => animal.Pays.ToPaysDto()),
                PaysId = animal.PaysId,
                DateMaj = animal.DateMaj,
                NomMere = animal.NomMere,
                NomPere = animal.NomPere,
                NumeroOfficielMere = animal.NumeroOfficielMere,
                NumeroOfficielPere = animal.NumeroOfficielPere,
                CodePaysMere = animal.CodePaysMere,
                CodePaysPere = animal.CodePaysPere,
                Presences = animal.Presences?.Select(o => o.ToPresenceDto(excludedTypes)).ToList(),
                HistoriqueVelages = animal.HistoriqueVelages?.Select(o => o.ToHistoriqueVelageDto(excludedTypes)).ToList()
            };
        }

        /// <summary>
        /// The reverse copy. Cheptel and Pays are converted only when present. Presences and
        /// HistoriqueVelages are not copied back, so the entity built here has none.
        /// </summary>
        public static Entity.Animal ToAnimalEntity(this AnimalDto animal)
        {
            if(animal == null)
            {
                return null;
            }
            return new Entity.Animal()
            {
                DateNaissance = animal.DateNaissance,
                Nom = animal.Nom,
                NumeroOfficiel = animal.NumeroOfficiel,
                NumeroTravail = animal.NumeroTravail,
                Race = animal.Race,
                Id = animal.Id,
                Cheptel = animal.Cheptel?.ToCheptelEntity(),
                CheptelId = animal.CheptelId,
                Pays = animal.Pays?.ToPaysEntity(),
                PaysId = animal.PaysId,
                DateMaj = animal.DateMaj,
                NomMere = animal.NomMere,
                NomPere = animal.NomPere,
                NumeroOfficielMere = animal.NumeroOfficielMere,
                NumeroOfficielPere = animal.NumeroOfficielPere,
                CodePaysMere = animal.CodePaysMere,
                CodePaysPere = animal.CodePaysPere
            };
        }
    }

    /// <summary>
    /// GetAsync finds an animal by country code and official number. ImportAnimauxInventaire
    /// receives the whole inventory content as one string.
    /// </summary>
    public interface IAnimalService
    {
        Task<AnimalDto> AddAsync(AnimalDto animal, string cheptelId, DateTime dateEntree);
        Task DeleteAsync(string animalId);
        Task<List<AnimalDto>> GetAllForCheptelAsync(string cheptelId);
        Task<List<AnimalDto>> GetAllAsync(string login, DateTime? dateMaj);
        Task SaveRangeAsync(List<AnimalDto> animaux);
        Task DeleteAllAsync();
        Task<AnimalDto> GetAsync(string codePays, string numeroOfficiel);
        Task ImportAnimauxInventaire(string lines);
    }
}
