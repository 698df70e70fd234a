/*
 * Journal entry type for general events, pushed through the events hub.
 */
namespace RALNONO.Server.API.Interface.Dto.Journal
{
    public class API_GeneralEventLog : API_EventLog
    {
    }
}
