/*
 * Journal entry type for audit events, pushed through the events hub.
 */
namespace RALNONO.Server.API.Interface.Dto.Journal
{
    public class API_AuditEventLog : API_EventLog
    {
    }
}
