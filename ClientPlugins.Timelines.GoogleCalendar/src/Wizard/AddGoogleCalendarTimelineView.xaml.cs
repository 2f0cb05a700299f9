/*
 * Code-behind for a wizard view whose constructor only loads its XAML.
 */
using System.Windows.Controls;
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    public partial class AddGoogleCalendarTimelineView : ViewControl
  {
    public AddGoogleCalendarTimelineView()
    {
      InitializeComponent();
    }
  }
}
