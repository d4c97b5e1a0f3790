// Stand-in for System.Diagnostics.EventLog, the Windows event log, which exists only on Windows.
// It writes each entry to standard error instead.
namespace System.Diagnostics
{
    public enum EventLogEntryType
    {
        Warning = 2,
    }

    public class EventLog
    {
        public static void WriteEntry(string source, string message, EventLogEntryType type, int eventID)
        {
            Console.Error.WriteLine(type + " " + eventID + " " + source + ": " + message);
        }
    }
}
