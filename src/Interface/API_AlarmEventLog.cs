/*
 * Journal entry type for alarm events, pushed through the events hub.
 */
namespace RALNONO.Server.API.Interface.Dto.Journal
{
    public class API_AlarmEventLog : API_EventLog
    {
    }
}
