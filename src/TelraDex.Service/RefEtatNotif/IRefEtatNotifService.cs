/*
 * Contract for looking up a notification state by its code.
 */
using TelraDex.Entity;

namespace TelraDex.Service.RefEtatNotif
{
    public interface IRefEtatNotifService
    {
        TelraDex.Dto.RefEtatNotifDto Get(string code);
    }
}
