namespace RALNONO.Server.API.Interface.Dto.Journal
{
    /// <summary>
    /// Journal entry type for technical events, pushed through the events hub.
    /// </summary>
    public class API_TechnicalEventLog : API_EventLog
    {
    }
}
