/*
 * One change record holding a description, a time and an author. Two constructors take the author
 * from the current session's user name, and the third sets all three values from saved data.
 */
using System;

namespace DatabaseNoteTaker.Model
{
    class HistoryItem
    {
        public string Description;
        public DateTime When;
        public string Who;

        public HistoryItem(string desc)
        {
            Who = MainWindow.Session.Settings.UserName;
            When = DateTime.Now;
            Description = desc;
        }
        public HistoryItem(string desc, DateTime when)
        {
            Who = MainWindow.Session.Settings.UserName;
            Description = desc;
            When = when;
        }
        public HistoryItem(string desc, string who, DateTime when)
        {
            Description = desc;
            Who = who;
            When = when;
        }
    }

}
