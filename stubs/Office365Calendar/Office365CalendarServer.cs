// Stand-in for the Office 365 calendar REST endpoint (API v1.0): serves GET <prefix>me/calendarview
// on 127.0.0.1 from an events file (a JSON array of events in the REST v1.0 shape: Subject,
// Body.Content, Location.DisplayName, Attendees[].Type/EmailAddress.Address, Start, End,
// IsCancelled), only the events overlapping startdatetime..enddatetime (times without an offset
// are UTC), as {"value": [...]}. A request without "Authorization: Bearer <token>" gets 401.
// Run: dotnet run --project stubs/Office365Calendar -- <port> <events file> <token>
// and point the plug-in at it with Office365ApiUrl=http://127.0.0.1:<port>/api/v1.0/
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Office365Calendar;

public sealed class Office365CalendarServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _eventsFile;
    private readonly string _token;

    public Office365CalendarServer(int port, string eventsFile, string token)
    {
        _eventsFile = eventsFile;
        _token = token;
        _listener.Prefixes.Add($"http://127.0.0.1:{port}/api/v1.0/");
        _listener.Start();
        Task.Run(Serve);
    }

    public static void Main(string[] args)
    {
        using var server = new Office365CalendarServer(int.Parse(args[0]), args[1], args[2]);
        Console.WriteLine($"Serving http://127.0.0.1:{args[0]}/api/v1.0/me/calendarview; Ctrl+C stops.");
        Thread.Sleep(Timeout.Infinite);
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
            var (status, body) = Answer(context.Request);
            context.Response.StatusCode = status;
            context.Response.ContentType = status == 200 ? "application/json" : "text/plain";
            var bytes = Encoding.UTF8.GetBytes(body);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    private (int Status, string Body) Answer(HttpListenerRequest request)
    {
        if (request.Headers["Authorization"] != "Bearer " + _token)
            return (401, "The access token is missing or not valid.");
        if (!request.Url!.AbsolutePath.EndsWith("/me/calendarview", StringComparison.OrdinalIgnoreCase))
            return (404, "No such resource: " + request.Url.AbsolutePath);
        if (!TryTime(request.QueryString["startdatetime"], out var from) || !TryTime(request.QueryString["enddatetime"], out var to))
            return (400, "startdatetime and enddatetime are required.");
        var events = JsonNode.Parse(File.ReadAllText(_eventsFile))!.AsArray()
            .Where(e => TryTime((string)e!["End"], out var end) && end > from && TryTime((string)e["Start"], out var start) && start < to)
            .Select(e => e!.DeepClone());
        return (200, new JsonObject { ["value"] = new JsonArray(events.ToArray()) }.ToJsonString());
    }

    private static bool TryTime(string text, out DateTime time) =>
        DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time);

    public void Dispose() => _listener.Close();
}
