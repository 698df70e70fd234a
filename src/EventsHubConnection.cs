/*
 * Wraps a SignalR client connection to the server's events hub and turns each incoming hub message
 * into a .NET event. The constructor builds the connection with either a bearer token fetched from
 * api/Token or a Basic header, registers the message handlers, and hooks the Closed callback;
 * callers then call ConnectToHub to start it. When the connection closes and auto-reconnect is on,
 * StartReconnecting retries ConnectToHub on a fixed delay up to the retry limit, sharing the
 * _retries counter across closes.
 */
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using RALNONO.Server.API.Interface.Data;
using RALNONO.Server.API.Interface.Dto.Journal;
using System.Text.Json;

namespace RALNONO.Server.API.Client.IO.Console
{
    public class EventsHubConnection
    {
        private HubConnection _hubConnection;
        private bool _autoReconnect;
        private TimeSpan _delay;
        /// <summary>
        /// Maximum consecutive failed attempts in StartReconnecting; 0 means retry without limit.
        /// </summary>
        private int _retryLimit;
        private string _token;
        private string _baseUrl;
        /// <summary>
        /// Failed attempts since the last successful start; reset to zero only when a reconnect
        /// succeeds.
        /// </summary>
        private int _retries;

        public EventsHubConnection(string baseUrl = "http://localhost:10695", string user = "Admin", string apiKey = "00000000-0000-0000-0000-000000000001",  bool autoReconnect = true, TimeSpan? delay = null, int retryLimit = 10, bool useToken = false)
        {
            // A null delay becomes one second between reconnect attempts.
            if (!delay.HasValue)
                delay = TimeSpan.FromSeconds(1);
            _delay= delay.Value;
            _retryLimit = retryLimit;
            _autoReconnect= autoReconnect;
            // _baseUrl must be set before GetToken runs below, since the token request builds its
            // base address from it.
            _baseUrl= baseUrl;
            
            if (useToken)
            {
                System.Console.WriteLine("Getting Token");
                // Blocks the constructor until the token request completes; a non-success response
                // leaves an empty token.
                _token = GetToken("admin", "admin").Result;
                System.Console.WriteLine("token: " + _token);
            }

            _hubConnection = new HubConnectionBuilder()
                .WithUrl(baseUrl + "/Hub/EventsHub", (s) =>
                {
                    // The provider reads _token each time it is asked, so it returns the value
                    // fetched above; otherwise every request carries a Basic header holding the
                    // base64 of the ASCII string "user:apiKey".
                    if (useToken)
                        s.AccessTokenProvider = () => Task.FromResult(_token);
                    else
                    {
                        var toEncode = user + ":" + apiKey;
                        byte[] data = ASCIIEncoding.ASCII.GetBytes(toEncode);
                        string base64 = Convert.ToBase64String(data);
                        s.Headers.Add("Authorization", "Basic " + base64);
                    }
                })
                .ConfigureLogging(logger =>
                {
                    logger.AddConsole();
                }).AddNewtonsoftJsonProtocol()
            .WithAutomaticReconnect()
            .Build();

            // Handlers are registered here, before ConnectToHub can start the connection.
            RegisterHubMethods();

            // A null exception marks a normal close and yields the plain closed message; otherwise
            // the error text is passed to HubDisconnected before any reconnecting starts.
            _hubConnection.Closed += (exception) =>
            {
                var message = exception != null ? "Error in connection: " + exception.Message : "Connection to API events Hub closed";

                HubDisconnected?.Invoke(this, message);
                // StartReconnecting is not awaited, so the handler returns at once while retries
                // run in the background.
                if (_autoReconnect)
                    StartReconnecting();
                
                return Task.CompletedTask;
            };
        }

        private async Task<string> GetToken(string username, string password)
        {
            // Send the request
            var loginJson = "{ username:\"" + username + "\", password:\"" + password + "\" }";
            using var httpClient = new HttpClient();
            httpClient.BaseAddress = new Uri(_baseUrl ?? string.Empty);
            using var response = await httpClient.PostAsync("api/Token", new StringContent(loginJson, Encoding.UTF8, "application/json"));
            // Verify the response was successful
            var resString = await response.Content.ReadAsStringAsync();
            // A failure status returns an empty token before the body, which may not be JSON, is
            // parsed.
            if (!response.IsSuccessStatusCode)
            {
                return "";
            }
            // Case-insensitive matching lets a lowercase token property in the JSON fill
            // LoginResult.Token.
            var responseModel = JsonSerializer.Deserialize<LoginResult>(resString, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

            // Return the new JWT
            return responseModel.Token;
        }

        

        private async void StartReconnecting()
        {
            // Loops until a start succeeds or, when the limit is nonzero, the failures reach it.
            // Example: limit 60 with a one-second delay gives at most 60 attempts, each failure
            // followed by a one-second wait.
            while (!(_retries >= _retryLimit && _retryLimit != 0))
            {
                var res = await ConnectToHub();
                // Success is detected by comparing to the exact string ConnectToHub returns.
                if (res == "Success")
                {
                    _retries = 0;
                    break;
                }
                _retries++;
                await Task.Delay(_delay);
            }
        }
        /// <summary>
        /// Starts the connection and reports the outcome as a string rather than throwing:
        /// "Success" after raising HubConnected, or "Failed: " plus the exception message.
        /// </summary>
        public async Task<string> ConnectToHub()
        {
            try
            {
                await _hubConnection.StartAsync();
            }
            catch (Exception ex)
            {
                return "Failed: " + ex.Message;
            }
            HubConnected?.Invoke(this, "HubConnected");
            return "Success";
        }

        private void RegisterHubMethods()
        {
            // Each registration maps a hub method name to a typed payload and re-raises it as the
            // matching event; with no subscribers the message is dropped.
            _hubConnection.On<API_IoChangeTriggerData>("IOEventArrived", (message) =>
            {
                IOEventArrived?.Invoke(this, message);
            });

            _hubConnection.On<API_AccessEventLog>("AccessEventArrived", (message) =>
            {
                AccessEventArrived?.Invoke(this, message);
            });
            _hubConnection.On<API_GeneralEventLog>("GeneralEventArrived", (message) =>
            {
                GeneralEventArrived?.Invoke(this, message);
            });
            _hubConnection.On<API_AuditEventLog>("AuditEventArrived", (message) =>
            {
                AuditEventArrived?.Invoke(this, message);
            });
            _hubConnection.On<API_CommEventLog>("CommEventArrived", (message) =>
            {
                CommEventArrived?.Invoke(this, message);
            });

            _hubConnection.On<API_TechnicalEventLog>("TechnicalEventArrived", (message) =>
            {
                TechnicalEventArrived?.Invoke(this, message);
            });

            _hubConnection.On<API_AlarmEventLog>("AlarmEventArrived", (message) =>
            {
                AlarmEventArrived?.Invoke(this, message);
            });
            _hubConnection.On<object>("StatusUpdate", (message) =>
            {
            });
            
        }

        /// <summary>
        /// Payload events, one for each typed hub method registered in RegisterHubMethods.
        /// </summary>
        public event EventHandler<API_IoChangeTriggerData> IOEventArrived;
        public event EventHandler<API_AccessEventLog> AccessEventArrived;
        public event EventHandler<API_GeneralEventLog> GeneralEventArrived;
        public event EventHandler<API_AuditEventLog> AuditEventArrived;
        public event EventHandler<API_CommEventLog> CommEventArrived;
        public event EventHandler<API_TechnicalEventLog> TechnicalEventArrived;
        public event EventHandler<API_AlarmEventLog> AlarmEventArrived;
        public event EventHandler<string> HubDisconnected;
        public event EventHandler<string> HubConnected;

    }
}
