// A stand-in for the server API's events hub (/Hub/EventsHub) and its token endpoint (api/Token),
// which can't be had here. It knows the one account of appsettings.json and sends each line typed
// on its input, "<hub method> <JSON>", to every connected client as that method with that JSON.
using System.Collections.Concurrent;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json.Linq;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
var app = builder.Build();
var account = app.Configuration.GetSection("Account");
var tokens = new ConcurrentDictionary<string, bool>();

bool SameUser(string user) => string.Equals(user, account["User"], StringComparison.OrdinalIgnoreCase);

// The client sends its login with unquoted names, which Newtonsoft.Json reads.
app.MapPost("/api/Token", async (HttpRequest request) =>
{
    var login = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
    if (!SameUser((string)login["username"]) || (string)login["password"] != account["Password"])
        return Results.Json(new { successful = false, error = "Wrong user name or password" }, statusCode: 401);
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = true;
    return Results.Json(new { token, successful = true });
});

// The hub takes Basic "user:apiKey" or a token issued above, as a Bearer header or access_token.
bool Authorized(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    if (!header.StartsWith("Basic "))
        return tokens.ContainsKey(header.StartsWith("Bearer ") ? header.Substring(7) : request.Query["access_token"].ToString());
    var pair = Encoding.ASCII.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
    return pair.Length == 2 && SameUser(pair[0]) && pair[1] == account["ApiKey"];
}

app.Use(async (context, next) =>
{
    if (context.Request.Path.StartsWithSegments("/Hub") && !Authorized(context.Request))
        context.Response.StatusCode = 401;
    else
        await next();
});
app.MapHub<EventsHub>("/Hub/EventsHub");

var hub = app.Services.GetRequiredService<IHubContext<EventsHub>>();
_ = Task.Run(async () =>
{
    string line;
    while ((line = Console.ReadLine()) != null)
    {
        var parts = line.Split(' ', 2);
        try
        {
            await hub.Clients.All.SendAsync(parts[0], JsonDocument.Parse(parts[1]).RootElement);
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
    }
});

app.Run();

class EventsHub : Hub
{
}
