using System;
using System.Collections.Generic;
using System.Reflection;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using IXVEVO.TouchpointAnalyticsClient.Providers.Memory;
using log4net.Config;
using Newtonsoft.Json;

namespace IXVEVO.TouchpointAnalyticsClient.Example
{
    /// <summary>
    /// Does the part of the program that loads providers: turns on the log, runs the memory
    /// provider once and prints each data class it collects as its key and its JSON.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            BasicConfigurator.Configure(log4net.LogManager.GetRepository(Assembly.GetEntryAssembly()));
            new MemoryProvider().CollectNewDataClasses(new ProviderStateFile(), new ConsoleCollector());
        }

        private class ConsoleCollector : IDataClassCollector
        {
            public void Collect(IEnumerable<DataClass> dataClasses)
            {
                foreach (var dataClass in dataClasses)
                {
                    var key = dataClass.GetType().GetCustomAttribute<DataClassKeyAttribute>().Key;
                    Console.WriteLine(key + " " + JsonConvert.SerializeObject(dataClass));
                }
            }
        }
    }
}
