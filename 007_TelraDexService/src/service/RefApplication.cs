using TelraDex.Db;
using TelraDex.Entity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace TelraDex.Service.RefApplication
{
    public interface IRefApplicationService
    {
        Task<Stream> Export(DateTime? dateMaj);
        IEnumerable<Entity.RefApplication> ImportCsvIntoPreferences(string csv);
    }
}
