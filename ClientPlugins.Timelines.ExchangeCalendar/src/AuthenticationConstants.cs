/*
 * Fixed sign-in settings shared as constants: client identifier, tenant, reply address and
 * requested Graph scope.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class AuthenticationConstants {
    public const string ClientId = "YOUR_CLIENT_ID";
    public const string Tenant = "common";
    public const string ReplyUri = "http://localhost";
    /// <summary>
    /// The ".default" scope asks for the permissions already granted to the app.
    /// </summary>
    public const string GraphResource = "https://graph.microsoft.com/.default";
}
