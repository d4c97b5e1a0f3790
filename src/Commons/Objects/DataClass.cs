using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// One snapshot that a provider collects.
    /// </summary>
    public abstract class DataClass
    {
        public abstract string ClassVersion { get; }

        public abstract DateTime DateTime { get; set; }
    }
}
