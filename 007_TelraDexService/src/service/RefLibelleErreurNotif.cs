using TelraDex.Db;
using TelraDex.Dto;
using TelraDex.Entity;
using TelraDex.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace TelraDex.Service.RefLibelleErreurNotif
{
    public interface IRefLibelleErreurNotifService
    {
        Task<RefLibelleErreurNotifDto> GetAsync(RefErreurNotifDto erreur, string codeLangage);
        Task SaveAsync(RefLibelleErreurNotifDto libelle);
    }
}
