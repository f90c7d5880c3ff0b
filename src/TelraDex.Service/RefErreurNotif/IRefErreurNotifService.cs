/*
 * Contract to add an error code with a label in one language for a country Id, and to fetch one by
 * country code and error code.
 */
using TelraDex.Dto;
using System.Threading.Tasks;

namespace TelraDex.Service.RefErreurNotif
{
    public interface IRefErreurNotifService
    {
        Task<RefErreurNotifDto> AddAsync(string paysId, string codeErreur, string libelle, string langageCode);

        Task<RefErreurNotifDto> GetAsync(string codePays, string codeErreur);
    }
}
