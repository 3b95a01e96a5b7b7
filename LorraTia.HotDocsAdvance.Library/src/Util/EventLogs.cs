/*
 * Retrieves every event log on the local machine through System.Diagnostics and checks whether a
 * named event source is registered.
 */
using System.Diagnostics;

namespace LorraTia.HotDocsAdvance.Library.Util
{
    public class EventLogs
    {

        public void ReadEventlogs()
        {

            EventLog[] eventLogs = EventLog.GetEventLogs();

            foreach (EventLog eventLog in eventLogs)
            {
            }

            EventLog.SourceExists("MySource");

        }
    }
}
