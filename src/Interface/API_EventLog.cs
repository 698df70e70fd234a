using System;

namespace RALNONO.Server.API.Interface.Dto.Journal
{
    /// <summary>
    /// What every journal event that the events hub pushes carries.
    /// </summary>
    public class API_EventLog
    {
        public long Id { get; set; }
        public DateTime Time { get; set; }
        public string Description { get; set; }
    }
}
