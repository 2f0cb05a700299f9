using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <summary>
    /// Row in the wizard's calendar list; raises a change event so the bound check box refreshes.
    /// </summary>
    public class GoogleCalendarListItem : INotifyPropertyChanged
    {
        public string Title { get; set; }

        public string Id { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Set when the list is mapped, from the calendar's background colour.
        /// </summary>
        public Brush SelectedBackgroundBrush { get; set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Raises the event only on a real change, so setting the same value again notifies
                // nothing.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
