namespace RALNONO.Server.API.Interface.Data
{
    /// <summary>
    /// An IO change as the events hub pushes it with IOEventArrived.
    /// </summary>
    public class API_IoChangeTriggerData
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public bool State { get; set; }
    }
}
