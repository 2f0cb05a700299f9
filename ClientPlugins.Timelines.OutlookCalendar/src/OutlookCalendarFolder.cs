/*
 * Holds the name and id of one Outlook calendar folder as plain settable properties, with no
 * checks on either value.
 */
namespace ClientPlugins.Timelines.OutlookCalendar
{
    public class OutlookCalendarFolder
    {
        private string _name;
        /// <summary>
        /// Both stay null until they are assigned.
        /// </summary>
        private string _id;

        public string Name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public string Id
        {
            get
            {
                return _id;
            }

            set
            {
                _id = value;
            }
        }
    }
}
