using TelraDex.Db;
using TelraDex.Dto;
using Microsoft.Extensions.Logging;
namespace TelraDex.Service.RefEtatNotif
{
    public interface IRefEtatNotifService
    {
        RefEtatNotifDto Get(string code);
    }
}
