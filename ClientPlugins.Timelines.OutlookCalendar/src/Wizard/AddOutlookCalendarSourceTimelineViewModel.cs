/*
 * A single-page wizard model that lets the user pick Outlook calendar folders, name the timeline,
 * set an update interval and choose whether to use categories, then creates or updates an Outlook
 * calendar timeline. On view load it fills the calendar list from OutlookCalendarCache. When an
 * existing timeline is in the wizard state, it also restores the checked folders and settings from
 * that timeline. Moving next fixes the interval and builds the timeline, then runs a one-day trial
 * read of activities. It records the timeline as new or updated in the shared wizard state, and on
 * failure stores the exception and shows the connection status.
 */
using Finkit.ManicTime.Client.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using ClientPlugins.Timelines.OutlookCalendar;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
	public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
	{
		private readonly ITimelineFactory timelineFactory;
		private readonly ITimelineEntityFactory timelineEntityFactory;
		private readonly GlobalAppSettings _globalAppSettings;

		private string _updateInterval;
		private string _title;
		private List<OutlookCalendarModelItem> _outlookCalendars;
		private bool _connectionStatusVisible;
		private Exception _error;
		private bool _useCategories;

		public string UpdateInterval
		{
			get => _updateInterval;
			set
			{
				if (_updateInterval == value) return;
				_updateInterval = value;
				OnPropertyChanged(nameof(UpdateInterval));
			}
		}
		public string Title
		{
			get => _title;
			set
			{
				if (_title == value) return;
				_title = value;
				OnPropertyChanged(nameof(Title));
			}
		}
		public List<OutlookCalendarModelItem> OutlookCalendars
		{
			get => _outlookCalendars;
			set
			{
				if (_outlookCalendars == value) return;
				_outlookCalendars = value;
				OnPropertyChanged(nameof(OutlookCalendars));
			}
		}
		public bool ConnectionStatusVisible
		{
			get => _connectionStatusVisible;
			set
			{
				if (_connectionStatusVisible == value) return;
				_connectionStatusVisible = value;
				OnPropertyChanged(nameof(ConnectionStatusVisible));
			}
		}
		public Exception Error
		{
			get => _error;
			set
			{
				if (_error == value) return;
				_error = value;
				OnPropertyChanged(nameof(Error));
			}
		}
		/// <summary>
		/// Computed from the list, so it raises no change notice itself; OnViewLoaded raises it
		/// after replacing the list.
		/// </summary>
		public bool MultipleCalendars => OutlookCalendars != null ? OutlookCalendars.Count > 1 : false;

		public bool UseCategories
		{
			get => _useCategories;
			set
			{
				if (_useCategories == value) return;
				_useCategories = value;
				OnPropertyChanged(nameof(UseCategories));
			}
		}

		public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
		{
			this.timelineFactory = timelineFactory;
			this.timelineEntityFactory = timelineEntityFactory;
			_globalAppSettings = globalAppSettings;

			DisplayName = Texts.OutlookCalendarTimeline;
			Title = Texts.OutlookCalendarTimeline;
			// An empty interval is replaced with "30" when the user moves next.
			UpdateInterval = string.Empty;
			HelpTopic = WebTopics.HelpAddOutlookTimeline;
			UseCategories = true;
		}

		public override void OnViewLoaded(bool isReloaded)
		{
			base.OnViewLoaded(isReloaded);

			// Each load rebuilds the items, so earlier check marks are lost and are set again
			// below.
			OutlookCalendars = OutlookCalendarCache.Refresh().Select(c => new OutlookCalendarModelItem
			{
				OutlookCalendarFolder = c
			}).ToList();

			// A single available calendar is preselected so the page can be finished without
			// checking it.
			if (OutlookCalendars.Count() == 1)
			{
				OutlookCalendars[0].IsChecked = true;
			}

			if (WizardState.Timeline != null)
			{
				// Folders are matched by Id against the calendars saved on the timeline being
				// edited; the cast throws if that timeline is not an OutlookCalendarTimeline.
				OutlookCalendars.Where(a => ((OutlookCalendarTimeline)WizardState.Timeline).OutlookCalendars.Any(c => c.OutlookCalendarId == a.OutlookCalendarFolder.Id)).Each(a => a.IsChecked = true);

				Title = string.IsNullOrWhiteSpace(WizardState.Timeline.TimelineName) ? Texts.DefaultTimelineName : WizardState.Timeline.TimelineName;
				// A fractional value such as 30.5 becomes "30.5", fails the int check on the next
				// step and is reset to 30.
				UpdateInterval = WizardState.Timeline.UpdateInterval.TotalMinutes.ToString();
				UseCategories = ((OutlookCalendarTimeline)WizardState.Timeline).UseCategories;
			}

			OnPropertyChanged(nameof(MultipleCalendars));
		}

		public override Task<bool> CanMoveToNextPage()
		{
			return Task.Run(() =>
			{
				// When editing, keeps the color already stored for a calendar; calendars not yet
				// on the timeline get the fixed value below.
				int GetColor(string outlookCalendarId)
				{
					if (WizardState.Timeline != null)
					{
						OutlookCalendar calendar = ((OutlookCalendarTimeline)WizardState.Timeline).OutlookCalendars.SingleOrDefault(c => c.OutlookCalendarId == outlookCalendarId);
						if (calendar != null)
						{
							return calendar.Color;
						}
					}

					return ByteUtility.GetInt(byte.MaxValue, 0, 0);
				}
				bool CheckCalendar()
				{
					try
					{
						List<OutlookCalendar> calendars = OutlookCalendars.Where(a => a.IsChecked).Select(a => new OutlookCalendar
						{
							Name = a.OutlookCalendarFolder.Name,
							OutlookCalendarId = a.OutlookCalendarFolder.Id,
							Color = GetColor(a.OutlookCalendarFolder.Id)
						}).ToList();

						// With nothing checked this returns false without setting Error, so the
						// caller still shows the connection status.
						if (calendars.Count() == 0)
						{
							return false;
						}

						OutlookCalendarTimeline timeline;
						if (WizardState.Timeline == null)
						{
							timeline = (OutlookCalendarTimeline)timelineFactory.Create(OutlookCalendarLoaderPlugin.TimelineTypeName, Title);
						}
						else
						{
							timeline = (OutlookCalendarTimeline)WizardState.Timeline;
						}

						timeline.TimelineName = string.IsNullOrWhiteSpace(Title) ? Texts.DefaultTimelineName : Title;
						// The dispatcher block has already made the text parse as an int, so Parse
						// succeeds here; for example "15" gives 15 minutes.
						timeline.UpdateInterval = TimeSpan.FromMinutes(string.IsNullOrWhiteSpace(UpdateInterval) ? 30 : int.Parse(UpdateInterval));
						timeline.OutlookCalendars = calendars;
						timeline.UseCategories = UseCategories;
						timeline.Description = "";
						// Trial read from now to one day later with the current Outlook settings.
						// If it throws, the catch keeps the timeline out of the wizard state,
						// though an edited timeline keeps the fields set above.
						OutlookCalendarReader.ReadActivities(calendars, UseCategories,
							() => timelineEntityFactory.Create<Group>(timeline),
							() => timelineEntityFactory.Create<Activity>(timeline),
							Clock.Now().DateTime,
							Clock.Now().AddDays(1).DateTime,
							_globalAppSettings.GetOutlookSettings(null, false).ToReaderSettings());

						// Whether a timeline already existed decides which list receives it.
						if (WizardState.Timeline == null)
						{
							WizardState.NewTimelines.Add(timeline);
						}
						else
						{
							WizardState.UpdatedTimelines.Add(timeline);
						}

						return true;
					}
					catch (Exception exception)
					{
						Error = exception;
					}

					return false;
				}
				// The work is queued to the thread pool but runs inside the UI dispatcher, because
				// it reads and sets bound properties.
				return Application.Current.Dispatcher.Invoke(() =>
				{
					// For example, "" or "abc" becomes "30" before CheckCalendar reads it.
					if (string.IsNullOrWhiteSpace(UpdateInterval) || !int.TryParse(UpdateInterval, out int _))
					{
						UpdateInterval = "30";
					}

					if (CheckCalendar())
					{
						return true;
					}

					// Reached when no calendar is checked or when building or reading threw.
					ConnectionStatusVisible = true;
					return false;
				});
			});
		}

		public override WizardModel<TimelineEditorWizardState> GetNextPage()
		{
			// This page ends the wizard, so there is no following page.
			return null;
		}

		public override bool IsLastPage => true;
	}
}
