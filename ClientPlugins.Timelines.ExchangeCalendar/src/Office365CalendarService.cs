/*
 * Fetches calendar events for a time range from an Office 365 REST endpoint and returns them as an
 * Office365CalendarItem array. Before each request, the shared credentials object is checked, and
 * if its token expires within five minutes it is refreshed, silently when a token cache exists and
 * through sign-in otherwise. When a timeline was passed and a refresh happened, the new token data
 * is copied onto that timeline and sent through the messaging client. The synchronous entry point
 * calls SetGlobalCredentialsFromTimelineOptions first, so the shared credentials reflect that
 * timeline before the check runs.
 */
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ClientPlugins.Timelines.ExchangeCalendar
{
    public class Office365CalendarService
    {
        private readonly Office365Authentication authentication;
        private readonly Office365Credentials globalCredentials;
        private readonly TimelinesMessageClient timelinesMessageClient;

        public Office365CalendarService(Office365Credentials globalCredentials, Office365Authentication authentication, TimelinesMessageClient timelinesMessageClient)
        {
            this.globalCredentials = globalCredentials;
            this.authentication = authentication;
            this.timelinesMessageClient = timelinesMessageClient;
        }

        /// <summary>Reads the items with the credentials stored on the timeline.</summary>
        public Office365CalendarItem[] GetTimelineDataForPeriod(DateTime from, DateTime to, ExchangeCalendarTimeline timeline)
        {
            globalCredentials.SetGlobalCredentialsFromTimelineOptions(timeline);
            // Blocks until the async call finishes; the awaits below use ConfigureAwait(false), so
            // their continuations do not need the calling thread's context, which this blocking
            // wait holds.
            return GetCalendarItems(from, to, timeline).GetAwaiter().GetResult();
        }

        /// <summary>
        /// With a null timeline, any refreshed token stays only in the shared credentials and
        /// nothing is sent through the messaging client.
        /// </summary>
        public async Task<Office365CalendarItem[]> GetCalendarItems(DateTime from, DateTime to, ExchangeCalendarTimeline timeline = null)
        {
            // Must finish before the header below reads AccessToken, so the request carries the
            // refreshed token.
            await EnsureAuthenticated(timeline).ConfigureAwait(continueOnCapturedContext: false);

            AuthenticationHeaderValue authorization = new AuthenticationHeaderValue("Bearer", globalCredentials.AccessToken);
            // The "s" format writes the dates as sortable ISO 8601 without an offset, e.g.
            // 2024-03-01T09:00:00. The API address is the setting Office365ApiUrl.
            string calendarEventUrl = String.Format("{0}me/calendarview?startdatetime={1:s}&enddatetime={2:s}", GlobalAppSettings.Get("Office365ApiUrl", "https://outlook.office.com/api/v1.0/"), from, to);
            string text;
            using (HttpClient client = new HttpClient())
            {
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                client.DefaultRequestHeaders.Add("X-Header-Name", "header-value");
                client.DefaultRequestHeaders.Authorization = authorization;
                // --execute a GET (read) to the event object

                var httpResponseMessage = await client.GetAsync(calendarEventUrl).ConfigureAwait(continueOnCapturedContext: false);
                // The body is read before the status check so that a failed response's text can go
                // into the exception message.
                text = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
                if (!httpResponseMessage.IsSuccessStatusCode)
                    throw new Exception($"Error with response. Code: {httpResponseMessage.StatusCode}. Reason: {text}");
            }

            // The response is a JSON object whose "value" property holds the event array, so only
            // that part is deserialized.
            return JsonConvert.DeserializeObject<Office365CalendarItem[]>(JObject.Parse(text)["value"].ToString(), new JsonSerializerSettings());
        }

        private async Task EnsureAuthenticated(ExchangeCalendarTimeline timeline)
        {
            TimeSpan tokenExpirationMargin = TimeSpan.FromMinutes(5);
            // Example: a token valid until 10:03 checked at 10:00 gives 10:03 < 10:05, so it is
            // refreshed now rather than risk expiring during the request.
            if (globalCredentials.ValidUntilUtc < DateTime.Now.Add(tokenExpirationMargin))
            {
                // refresh auth token
                if (globalCredentials.SerializedTokenCache != null)
                {
                    await authentication.RefreshTokenSilentlyAsync(false).ConfigureAwait(continueOnCapturedContext: false);
                }
                else
                {
                    // With no refresh token stored, the only way to get a new token is an
                    // interactive sign-in.
                    await authentication.AuthenticateAsync().ConfigureAwait(continueOnCapturedContext: false);
                }

                // Reached only after a refresh, so the timeline is rewritten and sent only when
                // the token changed.
                if (timeline != null)
                    UpdateTimeline(timeline);
            }
        }

        private void UpdateTimeline(ExchangeCalendarTimeline timeline)
        {
            timeline.AccessToken = globalCredentials.AccessToken;
            timeline.ValidUntilUtc = globalCredentials.ValidUntilUtc.ToString();
            // Each element of the token cache is widened to int before storing it on the
            // timeline.
            timeline.SerializedTokenCache = globalCredentials.SerializedTokenCache.Select(b => (int)b).ToArray();
            timeline.SerializedTokenCacheFormat = globalCredentials.TokenCacheFormat;
            // Blocks on the send; copying back the returned Version keeps the in-memory timeline
            // matched to the saved copy for later saves.
            Timeline savedTimeline = timelinesMessageClient.SendEvent(timeline, new ExchangeCalendarEvent()).Result;
            timeline.Version = savedTimeline.Version;
        }
    }
}
