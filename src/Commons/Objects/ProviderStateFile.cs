namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// What the program keeps for a provider between its runs.
    /// </summary>
    public class ProviderStateFile
    {
    }
}
