/*
 * Contract to read an error's label in a given language and to store a new label.
 */
using TelraDex.Dto;
using System.Threading.Tasks;

namespace TelraDex.Service.RefLibelleErreurNotif
{
    public interface IRefLibelleErreurNotifService
    {
        Task<RefLibelleErreurNotifDto> GetAsync(RefErreurNotifDto erreur, string codeLangage);

        Task SaveAsync(RefLibelleErreurNotifDto libelle);
    }
}
