using System;
using System.Collections.Generic;

namespace MagnuM
{
    /// <summary>
    /// What the app stores between runs: the saved systems and the app settings.
    /// </summary>
    public class UserData
    {
        public UserData()
        {
            AlarmSystems = new List<AlarmSystemInfo>();
            AppSettings = new AppSettings();
        }

        public List<AlarmSystemInfo> AlarmSystems { get; set; }
        public AppSettings AppSettings { get; set; }
    }

    /// <summary>
    /// One event of a tracker as the tracking server reports it.
    /// </summary>
    public class TrackerEvent
    {
        public TrackerEvent(DateTime date, string text)
        {
            Date = date;
            Text = text;
        }

        public DateTime Date { get; private set; }
        public string Text { get; private set; }
    }
}
