/*
 * Runs a console client that connects to a local events hub with Basic credentials and prints each
 * received event as JSON until Enter is pressed. Connection status handlers are attached before
 * the first connect so its outcome is printed; the event handlers are attached afterwards, and
 * ReadLine then keeps the process alive while events arrive.
 */
using RALNONO.Server.API.Interface.Data;
using RALNONO.Server.API.Interface.Dto.Journal;
using Newtonsoft.Json;
using System;


namespace RALNONO.Server.API.Client.IO.Console
{
    class Program
    {
        public static EventsHubConnection _hubConnection = null;

        static void Main(string[] args)
        {
            if (_hubConnection == null)
            {
                // Retry limit 60 with the default one-second delay allows up to 60 reconnect
                // attempts after a close; false selects Basic authentication over a token.
                _hubConnection = new EventsHubConnection("http://localhost:10695", "Admin", "00000000-0000-0000-0000-000000000001", true, null, 60, false);

                _hubConnection.HubConnected += (x, y) =>
                {
                    System.Console.WriteLine(y);
                };
                _hubConnection.HubDisconnected += (x, y) =>
                {
                    System.Console.WriteLine(y ?? "");
                };


                // Blocks until the first start attempt finishes; a failure is only printed and
                // does not trigger StartReconnecting, which runs only from the Closed handler.
                var result = _hubConnection.ConnectToHub().Result;
                System.Console.WriteLine("HubConnection result:" + result);
            }
           



            _hubConnection.IOEventArrived += (x, y) =>
            {
                // Newtonsoft serializes the payload object for display.
                var message = JsonConvert.SerializeObject(y);
                System.Console.WriteLine("IO event: " + message);
            };

            _hubConnection.AccessEventArrived += (x, y) =>
            {
                var message = JsonConvert.SerializeObject(y);
                System.Console.WriteLine("Access event: " + message);
            };

            _hubConnection.AlarmEventArrived += (x, y) =>
            {
                var message = JsonConvert.SerializeObject(y);
                System.Console.WriteLine("Alarm event: " + message);
            };

            _hubConnection.AuditEventArrived += (x, y) =>
            {
                var message = JsonConvert.SerializeObject(y);
                System.Console.WriteLine("Audit event: " + message);
            };
            
            _hubConnection.CommEventArrived += (x, y) =>
            {
                var message = JsonConvert.SerializeObject(y);
                System.Console.WriteLine("Comm event: " + message);
            };

            _hubConnection.TechnicalEventArrived += (x, y) =>
            {
                var message = JsonConvert.SerializeObject(y);
                System.Console.WriteLine("Tech event: " + message);
            };

            _hubConnection.GeneralEventArrived += (x, y) =>
            {
                var message = JsonConvert.SerializeObject(y);
                System.Console.WriteLine("General event: " + message);
            };

            // Keeps Main from returning; hub events continue to print until a line is entered.
            System.Console.ReadLine();


        }
    }
}
