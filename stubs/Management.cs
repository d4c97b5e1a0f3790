// Stand-in for System.Management (WMI), which exists only on Windows. It answers the four classes
// that the memory provider queries, in WMI's units and types, from this machine's proc/meminfo,
// proc/swaps and sys/firmware/dmi/tables/DMI under the folder that WMI_ROOT names ("/" when unset).
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Row = System.Collections.Generic.Dictionary<string, System.Func<object>>;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// One instance. A property is computed when it is read, so one whose source is missing throws
    /// then, as WMI does for a property that the class lacks.
    /// </summary>
    public class ManagementBaseObject
    {
        internal Row Properties;

        public object this[string propertyName]
        {
            get { return Properties.TryGetValue(propertyName, out var value) ? value() : throw new ManagementException("Not found"); }
        }
    }

    public class ManagementObjectCollection : List<ManagementBaseObject>
    {
    }

    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        /// <summary>Only the class after FROM is read: every property of it is selected.</summary>
        public ManagementObjectCollection Get()
        {
            return Cimv2.Instances(query.Split(' ').Last());
        }
    }

    public class ManagementClass
    {
        private readonly string path;

        /// <summary>A path such as root\cimv2:Win32_ComputerSystem.</summary>
        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return Cimv2.Instances(path.Split(':').Last());
        }
    }

    internal static class Cimv2
    {
        /// <summary>The files are read here, so a missing one fails the query.</summary>
        internal static ManagementObjectCollection Instances(string className)
        {
            IEnumerable<Row> rows = className switch
            {
                "Win32_ComputerSystem" => ComputerSystem(MemInfo()),
                "Win32_OperatingSystem" => OperatingSystem(MemInfo()),
                "Win32_PageFileUsage" => PageFileUsage(),
                "Win32_PhysicalMemoryArray" => PhysicalMemoryArray(),
                _ => throw new ManagementException("Invalid class"),
            };
            var instances = new ManagementObjectCollection();
            instances.AddRange(rows.Select(row => new ManagementBaseObject { Properties = row }));
            return instances;
        }

        private static string Source(string file)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("WMI_ROOT") ?? "/", file);
        }

        /// <summary>The kB values of proc/meminfo by name.</summary>
        private static Func<string, ulong> MemInfo()
        {
            var values = File.ReadLines(Source("proc/meminfo")).Select(line => line.Split(':'))
                .ToDictionary(field => field[0], field => ulong.Parse(field[1].Replace("kB", "").Trim()));
            return name => values.TryGetValue(name, out var kb) ? kb : throw new ManagementException("Not found");
        }

        private static Row[] ComputerSystem(Func<string, ulong> kb)
        {
            return new[] { new Row { ["TotalPhysicalMemory"] = () => kb("MemTotal") * 1024 } };
        }

        /// <summary>As on Windows, virtual memory is physical memory and the page files together.</summary>
        private static Row[] OperatingSystem(Func<string, ulong> kb)
        {
            return new[]
            {
                new Row
                {
                    ["FreePhysicalMemory"] = () => kb("MemAvailable"),
                    ["TotalVirtualMemorySize"] = () => kb("MemTotal") + kb("SwapTotal"),
                    ["FreeVirtualMemory"] = () => kb("MemAvailable") + kb("SwapFree"),
                },
            };
        }

        /// <summary>A row per swap area: Filename, Type, Size and Used in kB, Priority.</summary>
        private static Row[] PageFileUsage()
        {
            return File.ReadLines(Source("proc/swaps")).Skip(1)
                .Select(line => line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
                .Select(field => new Row { ["Name"] = () => field[0], ["AllocatedBaseSize"] = () => (uint)(ulong.Parse(field[2]) / 1024) })
                .ToArray();
        }

        /// <summary>
        /// A row per SMBIOS structure of type 16, Physical Memory Array. A structure is its formatted
        /// part, whose second byte is its length, then strings that end in two zero bytes; type 127
        /// ends the table. In type 16, 06h is the error correction, 07h the maximum capacity in kB,
        /// and from SMBIOS 2.7 (length 17h) 0Fh the capacity in bytes, used where 07h is 80000000h.
        /// </summary>
        private static List<Row> PhysicalMemoryArray()
        {
            var rows = new List<Row>();
            var file = Source("sys/firmware/dmi/tables/DMI");
            var table = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
            for (int at = 0; at + 4 <= table.Length && table[at] != 127;)
            {
                var structure = table.AsSpan(at, table[at + 1]).ToArray();
                if (structure[0] == 16)
                {
                    rows.Add(MemoryArray(structure));
                }
                at += structure.Length;
                while (at + 1 < table.Length && (table[at] | table[at + 1]) != 0)
                {
                    at++;
                }
                at += 2;
            }
            return rows;
        }

        private static Row MemoryArray(byte[] structure)
        {
            uint maxCapacity = BinaryPrimitives.ReadUInt32LittleEndian(structure.AsSpan(0x07));
            var row = new Row { ["MemoryErrorCorrection"] = () => (ushort)structure[0x06], ["MaxCapacity"] = () => maxCapacity };
            if (structure.Length >= 0x17)
            {
                row["MaxCapacityEx"] = () => maxCapacity == 0x80000000
                    ? BinaryPrimitives.ReadUInt64LittleEndian(structure.AsSpan(0x0F)) / 1024
                    : maxCapacity;
            }
            return row;
        }
    }
}
