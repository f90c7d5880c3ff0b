/*
 * Marker contract for presence operations; it declares no members.
 */
using TelraDex.Dto;

namespace TelraDex.Service.Presence
{
    public interface IPresenceService
    {
        
    }
}
