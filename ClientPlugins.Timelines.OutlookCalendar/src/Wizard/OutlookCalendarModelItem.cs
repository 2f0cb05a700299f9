/*
 * Bindable row for the wizard's calendar list, pairing a check state with a calendar folder. Each
 * setter raises PropertyChanged only when its value actually changes, so bound views refresh
 * without redundant notifications.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    // ReSharper disable once ExplicitCallerInfoArgument
                    OnPropertyChanged(nameof(IsChecked));
                }
            }
        }

        private OutlookCalendarFolder _outlookCalendarFolder;

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get { return _outlookCalendarFolder; }
            set
            {
                // Compares by reference, so assigning a different folder object with equal
                // contents still raises a notification.
                if (ReferenceEquals(_outlookCalendarFolder, value))
                {
                    return;
                }
                _outlookCalendarFolder = value;
                // ReSharper disable once ExplicitCallerInfoArgument
                OnPropertyChanged(nameof(OutlookCalendarFolder));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

       
        /// <summary>
        /// The caller-name default fills in the calling property's name when no argument is given.
        /// The setters here pass that name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
