/*
 * Lets the user sign in to Google, pick calendars and save them as a new or an edited Google
 * Calendar timeline in the wizard state. Whether `WizardState.Timeline` is null decides the mode.
 * In edit mode, `OnViewLoaded` loads calendars at once using the timeline's stored user id. In new
 * mode, `AuthorizeCommand` obtains `_credential` and then loads calendars under this page's random
 * `_userId`. When the user moves on, `CanMoveToNextPage` runs `ApplySettings` on the UI
 * dispatcher, which writes the checked calendar ids into the timeline.
 */
namespace ClientPlugins.Timelines.GoogleCalendar.Wizard;

using ClientPlugins.Timelines.GoogleCalendar.Properties;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Auth.OAuth2;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
{
	/// <summary>
	/// Enabled only for new timelines, as set at the end of `OnViewLoaded`.
	/// </summary>
	public DelegateCommand AuthorizeCommand
	{
		get
		{
			return this._authorizeCommand;
		}
		private set
		{
			this._authorizeCommand = value;
		}
	}

	public string Title
	{
		get
		{
			return this._title;
		}
		set
		{
			if (this._title == value)
			{
				return;
			}
			this._title = value;
			this.OnPropertyChanged("Title");
		}
	}

	public bool ConnectionStatusVisible
	{
		get
		{
			return this._connectionStatusVisible;
		}
		set
		{
			if (this._connectionStatusVisible == value)
			{
				return;
			}
			this._connectionStatusVisible = value;
			this.OnPropertyChanged("ConnectionStatusVisible");
			// `ConnectionSuccessful` has no setter, so it is raised here to make bindings re-read
			// it.
			this.OnPropertyChanged("ConnectionSuccessful");
		}
	}

	public Exception Error
	{
		get
		{
			return this._error;
		}
		set
		{
			if (this._error == value)
			{
				return;
			}
			this._error = value;
			this.OnPropertyChanged("Error");
			// Every change to a different instance opens the error dialog; assigning the same
			// instance again shows nothing.
			base.DialogManager.ShowErrorDialog(this._error);
		}
	}

	public GoogleCalendarListItem[] CalendarList
	{
		get
		{
			return this._calendarList;
		}
		set
		{
			if (this._calendarList == value)
			{
				return;
			}
			this._calendarList = value;
			this.OnPropertyChanged("CalendarList");
		}
	}

	public bool CalendarListVisible
	{
		get
		{
			return this._calendarListVisible;
		}
		set
		{
			if (this._calendarListVisible == value)
			{
				return;
			}
			this._calendarListVisible = value;
			this.OnPropertyChanged("CalendarListVisible");
		}
	}

	public bool ConnectionSuccessful
	{
		get
		{
			// True in edit mode, or once a credential exists, as long as no error is recorded. For
			// example, a new timeline whose sign-in failed has a null credential and a set
			// `Error`, giving false.
			return (base.WizardState.Timeline != null || this._credential != null) && this.Error == null;
		}
	}

	public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
	{
		this._timelineFactory = timelineFactory;
		this._googleCalendarService = googleCalendarService;
		base.DisplayName = Resources.ResourceManager.GetString("AddGoogleTimelineTitle2");
		this.Title = Resources.ResourceManager.GetString("AddGoogleTimelineTitle2");
		base.HelpTopic = WebTopics.HelpAddGoogleTimeline;
		this.AuthorizeCommand = new DelegateCommand(this.OnAuthorize);
	}

	public override async void OnViewLoaded(bool isReloaded)
	{
		base.OnViewLoaded(isReloaded);
		bool isNewTimeline = base.WizardState.Timeline == null;
		if (!isNewTimeline)
		{
			this.Title = string.IsNullOrEmpty(base.WizardState.Timeline.TimelineName) ? Resources.ResourceManager.GetString("AddGoogleTimelineDefaultName") : base.WizardState.Timeline.TimelineName;
			try
			{
				await this.LoadCalendarsAsync();
			}
			catch (Exception ex)
			{
				this.Error = ex;
			}
		}
		// Edited timelines reuse their stored `UserId`, so they need no new sign-in.
		this.AuthorizeCommand.IsEnabled = isNewTimeline;
	}

	private async void OnAuthorize()
	{
		try
		{
			// Navigation is blocked while sign-in runs, and the token source is stored so that
			// `OnCancel` can stop it; `finally` restores both.
			base.CanMoveNext = false;
			this._authorizationCancellation = new CancellationTokenSource();
			base.CanMoveBack = false;
			await this.ConnectAsync(this._authorizationCancellation.Token);
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception ex)
		{
			this._credential = null;
			this.Error = ex;
		}
		finally
		{
			base.CanMoveBack = true;
			base.CanMoveNext = true;
			// Once cleared, `OnCancel` no longer acts on this sign-in.
			this._authorizationCancellation = null;
		}
		// Calendars are loaded only with a credential; a failed or cancelled authorization starts
		// no second sign-in.
		try
		{
			if (this._credential != null)
				await this.LoadCalendarsAsync();
		}
		catch (Exception ex)
		{
			this.Error = ex;
		}
		// Raised after loading, since `_credential` changes without notifying.
		this.OnPropertyChanged("ConnectionSuccessful");
		this.CalendarListVisible = true;
	}

	public override async Task<bool> CanMoveToNextPage()
	{
		// `ApplySettings` touches bound properties and wizard state, so a pool task hands it to
		// the UI thread through `Dispatcher.Invoke`; its bool becomes this task's result.
		return await Task.Factory.StartNew(this.ApplySettingsOnDispatcher);
	}

	private async Task<bool> ConnectAsync(CancellationToken cancellationToken)
	{
		this._credential = await this._googleCalendarService.GetCredentialsAsync(this._userId, cancellationToken);
		return this._credential != null;
	}

	/// <summary>
	/// Returns false to keep the wizard on this page in two cases: a new timeline without a
	/// credential, or no calendar checked.
	/// </summary>
	private bool ApplySettings()
	{
		this.CalendarListVisible = false;
		GoogleCalendarTimeline googleCalendarTimeline;
		if (base.WizardState.Timeline == null)
		{
			if (this._credential == null)
			{
				return false;
			}
			// The timeline stores the same `_userId` that the credential was requested with, so
			// its later loads use that sign-in.
			googleCalendarTimeline = (GoogleCalendarTimeline)this._timelineFactory.CreateHiddenTimeline(GoogleCalendarLoaderPlugin.TimelineTypeName, "lelf5");
			googleCalendarTimeline.UserId = this._userId;
			googleCalendarTimeline.Description = "";
			googleCalendarTimeline.TypeName = GoogleCalendarLoaderPlugin.TimelineTypeName;
		}
		else
		{
			googleCalendarTimeline = (GoogleCalendarTimeline)base.WizardState.Timeline;
		}
		// An empty title falls back to the default-name resource.
		googleCalendarTimeline.TimelineName = string.IsNullOrEmpty(this.Title) ? Resources.ResourceManager.GetString("AddGoogleTimelineDefaultName") : this.Title;
		googleCalendarTimeline.UpdateInterval = TimeSpan.FromMinutes(ArrayResources.GetDouble(0));
		// A null list counts as empty and so ends in the selection error. For example, with three
		// calendars listed and one checked, `CalendarsToShow` gets that one id.
		GoogleCalendarListItem[] selectedCalendars = (from e in this.CalendarList ?? new GoogleCalendarListItem[0]
			where e.IsSelected
			select e).ToArray();
		if (!selectedCalendars.Any())
		{
			this.Error = new ApplicationException("At least one calendar needs to be selected.");
			this.CalendarListVisible = true;
			return false;
		}
		googleCalendarTimeline.CalendarsToShow = selectedCalendars.Select(e => e.Id).ToArray();
		// New timelines go to `NewTimelines` and edited ones to `UpdatedTimelines`.
		if (base.WizardState.Timeline == null)
		{
			base.WizardState.NewTimelines.Add(googleCalendarTimeline);
		}
		else
		{
			base.WizardState.UpdatedTimelines.Add(googleCalendarTimeline);
		}
		return true;
	}

	/// <summary>
	/// A single-page wizard: there is no next page, and `IsLastPage` is always true.
	/// </summary>
	public override WizardModel<TimelineEditorWizardState> GetNextPage()
	{
		return null;
	}

	public override bool IsLastPage
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Acts only while sign-in is running: it cancels the token and closes the dialog with a Cancel
	/// result.
	/// </summary>
	protected override void OnCancel()
	{
		if (this._authorizationCancellation != null)
		{
			this._authorizationCancellation.Cancel();
			base.CloseDialog(MessageButtons.Cancel);
		}
	}

	/// <summary>
	/// Uses the stored user id when editing and this page's `_userId` when new. For example, stored
	/// ids `{a}` with listed calendars `a` and `b` leave only `a` checked.
	/// </summary>
	private async Task LoadCalendarsAsync()
	{
		GoogleCalendarTimeline googleCalendarTimeline = (GoogleCalendarTimeline)base.WizardState.Timeline;
		if (googleCalendarTimeline == null)
		{
			this.CalendarList = await this._googleCalendarService.GetCalendarList(this._userId);
		}
		else
		{
			this.CalendarList = await this._googleCalendarService.GetCalendarList(googleCalendarTimeline.UserId);
			if (googleCalendarTimeline.CalendarsToShow != null)
			{
				this.CalendarList.Each(e =>
				{
					if (googleCalendarTimeline.CalendarsToShow.Contains(e.Id))
					{
						e.IsSelected = true;
					}
				});
			}
		}
		this.ConnectionStatusVisible = true;
	}

	private bool ApplySettingsOnDispatcher()
	{
		return Application.Current.Dispatcher.Invoke(this.ApplySettingsCallback);
	}

	private bool ApplySettingsCallback()
	{
		return this.ApplySettings();
	}

	private readonly ITimelineFactory _timelineFactory;

	private readonly GoogleCalendarService _googleCalendarService;

	private DelegateCommand _authorizeCommand;

	private string _title;

	private bool _connectionStatusVisible;

	private Exception _error;

	private GoogleCalendarListItem[] _calendarList;

	private bool _calendarListVisible;

	private UserCredential _credential;

	private CancellationTokenSource _authorizationCancellation;

	/// <summary>
	/// A fresh GUID for each view model instance, used both as the credential key and as the new
	/// timeline's `UserId`.
	/// </summary>
	private readonly string _userId = Guid.NewGuid().ToString();
}
