using System;
using System.Linq;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Utils
{
    public static class WmiUtils
    {
        /// <summary>
        /// Reads a property of the first instance of a class, given as namespace:class such as
        /// root\cimv2:Win32_ComputerSystem, converted to T.
        /// </summary>
        public static T GetSingleWmiValue<T>(string classPath, string property)
        {
            var instance = new ManagementClass(classPath).GetInstances().Cast<ManagementBaseObject>().First();
            return (T)Convert.ChangeType(instance[property], typeof(T));
        }
    }
}
