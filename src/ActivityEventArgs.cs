/*
 * Immutable event data that pairs an activity type with a description; both strings are stored
 * exactly as passed, null included, and exposed only through getters.
 */
using System;

namespace Quest.LogReader.SqlServer
{
    public class ActivityEventArgs : EventArgs
    {
        private string m_activityType;
        private string m_description;

        public ActivityEventArgs(string activityType, string description)
        {
            m_activityType = activityType;
            m_description = description;
        }

        public string ActivityType
        {
            get { return m_activityType; }
        }

        public string Description
        {
            get { return m_description; }
        }
    }
}
