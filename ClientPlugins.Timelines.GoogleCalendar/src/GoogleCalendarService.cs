/*
 * Reads a user's Google calendars and events for the timeline plugin, authorizing read-only
 * Calendar access separately for each timeline key. Every public call first obtains an OAuth
 * credential through GetCredentialsAsync, then builds a short-lived CalendarService that is
 * disposed at the end of the call. GetCalendarEvents loads the calendar color palette once into
 * CalendarColors, filters the calendar list, and fetches events for each chosen calendar into
 * CalendarGroup objects. GetCalendarList maps calendar entries to WPF list items with brushes.
 */
namespace ClientPlugins.Timelines.GoogleCalendar;

using System.Runtime.CompilerServices;
using System.Windows.Media;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Google.Apis.Util.Store;

/// <summary>
/// Service that gets data from calendar
/// </summary>
public class GoogleCalendarService
{
    private readonly FileDataStore _fileDataStore;
    private readonly string _clientSecret;
    private readonly string _clientId;

    /// <summary>
    /// Calendar color definitions keyed by color id; GetCalendarEvents fills this on first use and
    /// reuses it for later calls, whatever timeline key they pass.
    /// </summary>
    public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

    public GoogleCalendarService(string keyPath)
    {
        this._clientSecret = "sdfsdf";
        this._clientId = "sdfsdf";
        // With the second argument true, keyPath is used as a full folder path rather than one
        // under the application data folder; OAuth tokens are saved there per user key.
        this._fileDataStore = new FileDataStore(keyPath, true);
    }

    public async Task GetColors(string timelineKey)
    {
        var credential = await this.GetCredentialsAsync(timelineKey, CancellationToken.None);

        var initializer = new BaseClientService.Initializer
        {
            HttpClientInitializer = credential,
            ApplicationName = "Get colors",
        };

        using var service = new CalendarService(initializer);

        var colors = await service.Colors.Get().ExecuteAsync();
        // Only the calendar palette is kept; event colors in the response are ignored.
        this.CalendarColors = colors.Calendar;
    }

    public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
    {
        try
        {
            var clientSecrets =
                new ClientSecrets
                {
                    ClientId = this._clientId,
                    ClientSecret = this._clientSecret,
                };

            // The timeline key is the user id, so each key has its own stored token; when none is
            // stored, the broker runs the interactive sign-in and saves the result to the file
            // store.
            return await GoogleWebAuthorizationBroker.AuthorizeAsync(
                clientSecrets,
                new[]
                {
                    CalendarService.Scope.CalendarReadonly,
                },
                timelineKey,
                cancellationToken,
                this._fileDataStore,
                null).ConfigureAwait(false);
        }
        catch (ArgumentException)
        {
            // Any ArgumentException raised while authorizing surfaces with this message only.
            throw new ArgumentException("Missing file secrets. Cannot preceed without it!");
        }
    }

    public async Task<CalendarGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
    {
        if (this.CalendarColors == null)
        {
            await this.GetColors(timelineKey);
        }

        var credential = await this.GetCredentialsAsync(timelineKey, CancellationToken.None);

        var initializer = new BaseClientService.Initializer
                          {
                              HttpClientInitializer = credential,
                              ApplicationName = "TIME APP",
                          };

        using var service = new CalendarService(initializer);

        var calendarList = await service.CalendarList.List().ExecuteAsync();

        // A null calendarIds selects every calendar; an empty array selects none.
        var calendars = calendarList.Items.Where(calendar => calendarIds == null || calendarIds.Contains(calendar.Id));
        var calendarGroups = new List<CalendarGroup>();

        foreach (var calendar in calendars)
        {
            var events = await this.GetCalendarEvents(service, calendar.Id, from, to);

            var eventGroup = new CalendarGroup
                             {
                                 Id = calendar.Id,
                                 Title = calendar.Summary,
                                 Color = System.Drawing.ColorTranslator.FromHtml(this.CalendarColors[calendar.ColorId].Background).ToArgb() & 0xFFFFFF,
                                 CalendarEvents = events.Items.Select(CalendarEvent.FromGoogleEvent).ToArray(),
                             };
            calendarGroups.Add(eventGroup);
        }

        return calendarGroups.ToArray();
    }

    public async Task<Events> GetCalendarEvents(CalendarService service, string calendarId, DateTime from, DateTime to)
    {
        var calendarEvents = service.Events.List(calendarId);

        // The API returns events that end after TimeMin and start before TimeMax, so events
        // overlapping either edge are included.
        calendarEvents.TimeMin = from;
        calendarEvents.TimeMax = to;
        // Expands recurring events into their individual occurrences.
        calendarEvents.SingleEvents = true;

        return await calendarEvents.ExecuteAsync();
    }

    public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
    {
        var credential = await this.GetCredentialsAsync(timelineKey, CancellationToken.None);

        var initializer = new BaseClientService.Initializer
                          {
                              HttpClientInitializer = credential,
                              ApplicationName = "Get calendars"
                          };

        using var service = new CalendarService(initializer);

        var calendarList = await service.CalendarList.List().ExecuteAsync();

        return calendarList.Items.Select(this.MapToModel).ToArray();
    }

    private Color ColorFromDrawing(System.Drawing.Color color)
    {
        // Copies each channel of a System.Drawing color into a WPF media color.
        return Color.FromArgb(color.A, color.R, color.G, color.B);
    }

    private GoogleCalendarListItem MapToModel(CalendarListEntry entry)
    {
        return new GoogleCalendarListItem
               {
                   Title = entry.Summary,
                   Id = entry.Id,
                   Description = entry.Description,
                   SelectedBackgroundBrush = new SolidColorBrush(this.ColorFromDrawing(System.Drawing.ColorTranslator.FromHtml(entry.BackgroundColor))),
               };
    }
}
