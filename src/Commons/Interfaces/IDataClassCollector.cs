using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces
{
    /// <summary>
    /// Takes what a provider collected. The program that loads the providers implements it.
    /// </summary>
    public interface IDataClassCollector
    {
        void Collect(IEnumerable<DataClass> dataClasses);
    }
}
