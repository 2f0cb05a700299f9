// Stand-in for the generated EWS proxy and the Exchange server it talks to: instead of calling
// the server, the client checks the user name and password against a mailbox file and returns that
// mailbox's calendar items in the view's range. The file is named by the setting (environment
// variable) Exchange365MailboxFile and holds
// [{"User": "...", "Password": "...", "Items": [{"Subject", "Start", "End", "IsCancelled",
//   "TextBody", "Location", "Sensitivity": "Normal|Personal|Private|Confidential",
//   "RequiredAttendees": [{"Mailbox": {"EmailAddress": "..."}}]}]}].
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Security;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Exchange365WS;

public class ExchangeServicePortTypeClient
{
    public ExchangeServicePortTypeClient(Binding binding, EndpointAddress remoteAddress)
    {
    }

    public ClientCredentials ClientCredentials { get; } = new();

    public CalendarItemType[] GetCalendarItems(CalendarViewType view)
    {
        var path = Environment.GetEnvironmentVariable("Exchange365MailboxFile") is { Length: > 0 } file ? file : "mailboxes.json";
        var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, Converters = { new JsonStringEnumConverter() } };
        var user = ClientCredentials.UserName;
        var mailbox = JsonSerializer.Deserialize<Mailbox[]>(File.ReadAllText(path), options)
            .FirstOrDefault(m => string.Equals(m.User, user.UserName, StringComparison.OrdinalIgnoreCase) && m.Password == user.Password)
            ?? throw new MessageSecurityException("The HTTP request is unauthorized: wrong user name or password.");
        var items = mailbox.Items.Where(i => i.End > view.StartDate && i.Start < view.EndDate).OrderBy(i => i.Start);
        return (view.MaxEntriesReturnedSpecified ? items.Take(view.MaxEntriesReturned) : items).ToArray();
    }

    // No channel is opened here, so closing or aborting it has nothing to release.
    public void Close()
    {
    }

    public void Abort()
    {
    }

    private class Mailbox
    {
        public string User { get; set; }
        public string Password { get; set; }
        public CalendarItemType[] Items { get; set; } = [];
    }
}

public class CalendarViewType
{
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
    public int MaxEntriesReturned { get; set; }
    public bool MaxEntriesReturnedSpecified { get; set; }
}

public class CalendarItemType
{
    public bool IsCancelled { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string Subject { get; set; }
    public string TextBody { get; set; }
    public string Location { get; set; }
    public CalendarItemSensitivityType Sensitivity { get; set; }
    public AttendeeType[] RequiredAttendees { get; set; }
}

public enum CalendarItemSensitivityType
{
    Normal,
    Personal,
    Private,
    Confidential,
}

public class AttendeeType
{
    public EmailAddressType Mailbox { get; set; }
}

public class EmailAddressType
{
    public string EmailAddress { get; set; }
}
