/*
 * Journal entry type for communication events, pushed through the events hub.
 */
namespace RALNONO.Server.API.Interface.Dto.Journal
{
    public class API_CommEventLog : API_EventLog
    {
    }
}
