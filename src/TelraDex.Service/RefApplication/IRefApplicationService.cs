/*
 * Contract for exporting RefApplication rows as a stream, optionally only those updated since a
 * date, and for parsing CSV text into RefApplication entities.
 */
using TelraDex.Dto;
using TelraDex.Entity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace TelraDex.Service.RefApplication
{
    public interface IRefApplicationService
    {
        Task<Stream> Export(DateTime? dateMaj);

        IEnumerable<TelraDex.Entity.RefApplication> ImportCsvIntoPreferences(string csvData);
    }
}
