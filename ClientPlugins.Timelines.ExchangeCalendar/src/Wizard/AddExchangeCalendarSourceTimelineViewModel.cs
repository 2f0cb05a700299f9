/*
 * This wizard page adds or edits an Exchange calendar timeline. When an existing timeline is
 * opened, OnViewLoaded copies its name, its update interval in days and its stored credentials
 * into the page and the shared Office365Credentials. TestConnection refreshes the token and reads
 * today's calendar items to set IsAuthSuccess. CanMoveToNextPage runs on the UI dispatcher: it
 * repairs the interval, then saves the timeline only if the connection test passed. IsAuthSuccess
 * starts false, and only TestConnection sets it true, so a successful test must come before the
 * wizard can finish.
 */
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using System;
using System.Linq;
using System.Threading.Tasks;
using Timeline = Finkit.ManicTime.Plugins.Timelines.Timeline;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard;

public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
    /// <summary>
    /// This is an interval in days, as text. CanMoveToNextPage falls back to it when the entry is
    /// empty or not an integer.
    /// </summary>
    private const string DefaultUpdateInterval = "1";

    private readonly ITimelineFactory _timelineFactory;
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly Office365Authentication _authentication;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalendarService;
    private readonly IPE _passwordProtection;
    private readonly GlobalAppSettings _globalAppSettings;
    /// <summary>
    /// Set only once OnViewLoaded has applied an existing timeline; TestConnection passes its
    /// negation to RefreshTokenSilentlyAsync.
    /// </summary>
    private bool _isInitialPageDisplayed;
    /// <summary>
    /// The value is held as text so the view can bind free input. It is parsed as a whole number of
    /// days only when the timeline is saved.
    /// </summary>
    private string _updateInterval;
    private string _title;
    private bool _connectionStatusVisible;
    /// <summary>
    /// This is true only after both the token refresh and the calendar read in TestConnection
    /// succeed. A later failed test sets it back to false.
    /// </summary>
    private bool _isAuthSuccess;
    private Exception _error;
    public DelegateCommand TestConnectionCommand { get; set; }
    public string UpdateInterval
    {
        get => _updateInterval;
        set
        {
            // The equality guard skips the change notification when the value is unchanged. The
            // other setters follow the same pattern.
            if (_updateInterval == value)
                return;
            _updateInterval = value;
            OnPropertyChanged();
        }
    }
    public string Title
    {
        get => _title;
        set
        {
            if (_title == value)
                return;
            _title = value;
            OnPropertyChanged();
        }
    }
    public bool ConnectionStatusVisible
    {
        get => _connectionStatusVisible;
        set
        {
            if (_connectionStatusVisible == value)
                return;
            _connectionStatusVisible = value;
            OnPropertyChanged();
        }
    }

    public bool IsAuthSuccess
    {
        get => _isAuthSuccess;
        set
        {
            if (_isAuthSuccess == value)
                return;
            _isAuthSuccess = value;
            OnPropertyChanged();
        }
    }

    public Exception Error
    {
        get => _error;
        set
        {
            if (_error == value)
                return;
            _error = value;
            OnPropertyChanged();
        }
    }

    public AddExchangeCalendarSourceTimelineViewModel(
        ITimelineFactory timelineFactory,
        ITimelineEntityFactory timelineEntityFactory,
        Office365Credentials credentials,
        Office365Authentication authentication,
        Office365CalendarService office365CalendarService,
        IPE passwordProtection,
        GlobalAppSettings globalAppSettings)
    {
        _timelineFactory = timelineFactory;
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _authentication = authentication;
        _office365CalendarService = office365CalendarService;
        _passwordProtection = passwordProtection;
        _globalAppSettings = globalAppSettings;

        DisplayName = Strings.AddExchangeTimelineHeader;
        Title = Strings.AddExchangeTimelineHeader;
        UpdateInterval = DefaultUpdateInterval;
        HelpTopic = WebTopics.HelpAddExchangeTimeline;
        IsAuthSuccess = false;
        // The command is enabled from the start, so the user can test the connection before
        // anything else is filled in.
        TestConnectionCommand = new DelegateCommand(TestConnection) { IsEnabled= true};
    }

    public override void OnViewLoaded(bool isReloaded)
    {
        base.OnViewLoaded(isReloaded);

        // For a new timeline there is nothing to prefill, and _isInitialPageDisplayed stays false.
        if (WizardState.Timeline == null)
        {
            return;
        }

        // set existing settings
        Title = String.IsNullOrEmpty(WizardState.Timeline.TimelineName)
            ? Shared.TimelineName
            : WizardState.Timeline.TimelineName;

        var timeline = (ExchangeCalendarTimeline) WizardState.Timeline;
        if (timeline != null)
        {
            var updateInterval = timeline.UpdateInterval;
            // A two-day interval gives TotalDays 2, shown as "2". This matches the integer that
            // SaveTimeline parses back.
            UpdateInterval = updateInterval.TotalDays.ToString();

            // This puts the timeline's saved credentials into the shared credentials object, whose
            // token values SaveTimeline later copies back onto the timeline.
            _credentials.SetGlobalCredentialsFromTimelineOptions(timeline);
        }

        _isInitialPageDisplayed = true;
    }

    private async void TestConnection()
    {
        Error = null;
        // The old status is hidden so that a retry starts clean. It reappears only on failure.
        ConnectionStatusVisible = false;
        try
        {
            await _authentication.RefreshTokenSilentlyAsync(!_isInitialPageDisplayed).ConfigureAwait(false);
            // Start and end are both today's date. The items are not used; the call only proves
            // that the refreshed token can read the calendar.
            await _office365CalendarService.GetCalendarItems(Clock.Now().Date, Clock.Now().Date, null);
            IsAuthSuccess = true;
        }
        catch (Exception e)
        {
            Error = e;
            IsAuthSuccess = false;
            // Showing the status displays the stored exception. IsAuthSuccess stays false, so
            // CanMoveToNextPage will refuse to save.
            ConnectionStatusVisible = true;
        }
    }

    public override Task<bool> CanMoveToNextPage()
        => Task.Run(() => System.Windows.Application.Current.Dispatcher.Invoke(() => {
            // For example, "" or "abc" becomes "1", and "3" stays as it is. After this step,
            // int.Parse in SaveTimeline gets text that int.TryParse has accepted.
            if (String.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out int _))
            {
                UpdateInterval = DefaultUpdateInterval;
            }

            if (IsAuthSuccess)
            {
                SaveTimeline();
                return true;
            }
            else
            {
                // When the connection is untested or failed, the page shows the status instead of
                // saving and stays on this page.
                ConnectionStatusVisible = true;
                return false;
            }
        }));


    /// <summary>
    /// Creates the new timeline, or updates the edited one, with the title, the interval in days
    /// and the credentials of the connection test, for the client to save.
    /// </summary>
    private void SaveTimeline()
    {
        // In edit mode the timeline being edited is reused. Otherwise the factory creates a
        // timeline of this plugin's type, named by Title.
        var timeline = (ExchangeCalendarTimeline)(WizardState.Timeline ?? _timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, Title));
        timeline.TimelineName = Title;
        // For example, "7" is stored as a TimeSpan of seven days.
        timeline.UpdateInterval = TimeSpan.FromDays(int.Parse(UpdateInterval));
        timeline.AccessToken = _credentials.AccessToken;
        timeline.ValidUntilUtc = _credentials.ValidUntilUtc.ToString();
        // Each element of the cached token data is cast to int. A null cache leaves the property
        // null.
        timeline.SerializedTokenCache = _credentials.SerializedTokenCache?.Select(value => (int)value).ToArray();
        timeline.SerializedTokenCacheFormat = _credentials.TokenCacheFormat;
        (WizardState.Timeline == null ? WizardState.NewTimelines : WizardState.UpdatedTimelines).Add(timeline);
    }

    #region Next page

    public override WizardModel<TimelineEditorWizardState>? GetNextPage()
    {
        // There is no page after this one. Together with IsLastPage being true, this makes this
        // page finish the wizard once CanMoveToNextPage returns true.
        return null;
    }

    public override bool IsLastPage => true;

    #endregion Next page
}
