/*
 * Base for services: gives each derived service the shared database context and a logger, and
 * checks parsed CSV rows before an import is saved.
 */
using TelraDex.Db;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using TelraDex.Common.Exceptions;
using TelraDex.Resources;
using TinyCsvParser.Mapping;

namespace TelraDex.Service {
    public abstract class BaseService {
        protected readonly ILogger Log;
        protected readonly TelraDexContext db;
        protected BaseService(TelraDexContext db, Type logFor, ILoggerProvider logProvider) {
            this.db = db;
            // The logger category is the short type name passed in, for example
            // "UtilisateurService", not the namespace-qualified name.
            Log = logProvider.CreateLogger(logFor.Name);
        }

        /// <summary>
        /// Une ligne qui ne se lit pas arrête l'import : rien n'est enregistré
        /// </summary>
        protected static void VerifierLignesCsv<T>(IEnumerable<CsvMappingResult<T>> lignes) {
            if (lignes.Any(o => !o.IsValid)) {
                throw new MetierException(AppResources.ErreurSauvegarde);
            }
        }
    }
}
