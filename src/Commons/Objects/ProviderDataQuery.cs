using System;
using System.Collections.Generic;
using System.Management;

namespace IXVEVO.TouchpointAnalyticsClient.Commons.Objects
{
    /// <summary>
    /// The rows of one WMI query: MoveNext steps to the next row, and the Read methods read a
    /// property of it. A missing property or a value that doesn't convert throws.
    /// </summary>
    public class ProviderDataQuery
    {
        private readonly Queue<Func<string, object>> rows = new Queue<Func<string, object>>();
        private Func<string, object> current;

        /// <summary>
        /// Runs the query now, so a WMI failure throws here.
        /// </summary>
        public ProviderDataQuery(string wql)
        {
            foreach (ManagementBaseObject row in new ManagementObjectSearcher(wql).Get())
            {
                rows.Enqueue(name => row[name]);
            }
        }

        /// <summary>
        /// Yields the given rows, with no query run.
        /// </summary>
        protected ProviderDataQuery(IEnumerable<IDictionary<string, object>> rows)
        {
            foreach (var row in rows)
            {
                this.rows.Enqueue(name => row[name]);
            }
        }

        public bool MoveNext()
        {
            return rows.TryDequeue(out current);
        }

        public string ReadString(string name)
        {
            return Read<string>(name);
        }

        public long ReadLong(string name)
        {
            return Read<long>(name);
        }

        public double ReadDouble(string name)
        {
            return Read<double>(name);
        }

        public uint ReadUint(string name)
        {
            return Read<uint>(name);
        }

        private T Read<T>(string name)
        {
            return (T)Convert.ChangeType(current(name), typeof(T));
        }
    }
}
