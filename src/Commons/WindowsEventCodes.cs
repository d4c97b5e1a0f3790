namespace IXVEVO.TouchpointAnalyticsClient.Commons
{
    /// <summary>
    /// The event ids of the entries that providers write to the Windows event log.
    /// </summary>
    public enum WindowsEventCodes
    {
        MemoryProviderGeneralError,
        WmiFailedError,
        MemoryProviderFormatError,
        MemoryProviderUnknownError,
    }
}
