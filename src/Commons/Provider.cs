using System;
using System.Collections.Generic;
using System.Diagnostics;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    /// <summary>
    /// A source of data classes that the program loads and asks for new ones.
    /// </summary>
    public abstract class Provider
    {
        private const string EventLogSource = "TouchpointAnalyticsClient";

        public abstract string Name { get; }

        public abstract Type DataClassType { get; }

        public abstract WindowsEventCodes DefaultErrorCode { get; }

        public abstract void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassCollector);

        /// <summary>
        /// Hands the whole list to the collector, even when it is empty.
        /// </summary>
        protected void CollectDataClasses(IEnumerable<DataClass> dataClasses, IDataClassCollector dataClassCollector)
        {
            dataClassCollector.Collect(dataClasses);
        }

        /// <summary>
        /// Writes a warning entry to the Windows event log, with the code as its event id.
        /// </summary>
        protected void LogWindowsEventWarning(string message, WindowsEventCodes code)
        {
            EventLog.WriteEntry(EventLogSource, message, EventLogEntryType.Warning, (int)code);
        }
    }
}
