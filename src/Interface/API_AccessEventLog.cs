/*
 * Journal entry type for access events, pushed through the events hub.
 */
namespace RALNONO.Server.API.Interface.Dto.Journal
{
    public class API_AccessEventLog : API_EventLog
    {
    }
}
