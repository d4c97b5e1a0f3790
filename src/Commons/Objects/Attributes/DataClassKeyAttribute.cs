using System;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes
{
    /// <summary>
    /// The key under which the program stores a data class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DataClassKeyAttribute : Attribute
    {
        public DataClassKeyAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
