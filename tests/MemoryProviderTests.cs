/*
 * Tests the memory provider by replacing its four WMI reads with fixed rows and running
 * CollectNewDataClasses with a collector that records the list it receives. The tests check the
 * single snapshot's megabyte values, the capacity fallback, the error-correction name, the
 * behaviour on failure and the JSON round trip. Collect returns null when the collector was never
 * called, which tells a failed query apart from an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Memory;
using IXVEVO.TouchpointAnalyticsClient.Providers.Memory;
using Newtonsoft.Json;
using Xunit;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace IXVEVO.TouchpointAnalyticsClient.Tests
{
    public class MemoryProviderTests
    {
        private class Rows : ProviderDataQuery
        {
            /// <summary>
            /// Feeds dictionaries through the protected constructor, so no WMI query runs and a
            /// missing key throws on read.
            /// </summary>
            public Rows(params Row[] rows) : base(rows)
            {
            }
        }

        // Rows in WMI's units and types: bytes, kB for the operating system and memory array, MB for page files.
        private class TestProvider : MemoryProvider
        {
            public bool QueryFails;
            /// <summary>
            /// Typed object so that a test can swap in a string that fails conversion.
            /// </summary>
            public object FreePhysicalMemory = 4194304UL;
            /// <summary>
            /// MaxCapacityEx 33554432 kB is 32768 MB, while MaxCapacity would give 2097152, so the
            /// expected result shows which one is read.
            /// </summary>
            public Row MemoryArray = new Row { ["MaxCapacityEx"] = 33554432UL, ["MaxCapacity"] = 2147483648U, ["MemoryErrorCorrection"] = (ushort)6 };

            protected override ProviderDataQuery GetWmiPfu()
            {
                // The asserts expect only the first row, named C:\a.sys with 2048 MB, not the 2560
                // MB sum of both rows.
                return new Rows(new Row { ["Name"] = "C:\\a.sys", ["AllocatedBaseSize"] = 2048U }, new Row { ["Name"] = "D:\\b.sys", ["AllocatedBaseSize"] = 512U });
            }

            protected override ProviderDataQuery GetWmiOs()
            {
                // Throws from the query itself, as a WMI failure would.
                return QueryFails ? throw new InvalidOperationException("WMI is down")
                    : new Rows(new Row { ["FreePhysicalMemory"] = FreePhysicalMemory, ["TotalVirtualMemorySize"] = 10485760UL, ["FreeVirtualMemory"] = 6291456UL });
            }

            protected override long GetWmiTotalPhysicalMemory()
            {
                // 8 GiB in bytes, which is 8192 MB.
                return 8589934592L;
            }

            protected override ProviderDataQuery GetWmiPma()
            {
                return new Rows(MemoryArray);
            }
        }

        private class Collector : IDataClassCollector
        {
            public List<DataClass> Received;

            public void Collect(IEnumerable<DataClass> dataClasses)
            {
                // Received stays null until Collect runs, so a test can tell no call from a call
                // with an empty list.
                Received = dataClasses.ToList();
            }
        }

        /// <summary>
        /// Adds no members; it exists to show that equality also compares the runtime type.
        /// </summary>
        private class SubMemoryDataClass : MemoryDataClass
        {
        }

        private static List<DataClass> Collect(TestProvider provider)
        {
            var collector = new Collector();
            provider.CollectNewDataClasses(new ProviderStateFile(), collector);
            return collector.Received;
        }

        [Fact]
        public void CollectsOneSnapshotInMegabytes()
        {
            var memory = (MemoryDataClass)Collect(new TestProvider()).Single();

            // 8589934592 bytes / 1048576 = 8192, and 4194304, 10485760 and 6291456 kB / 1024 give
            // 4096, 10240 and 6144.
            Assert.Equal(new long[] { 8192, 4096, 10240, 6144, 2048 },
                new[] { memory.TotalPhysical, memory.FreePhysical, memory.TotalVirtual, memory.FreeVirtual, memory.PageFileSpace });
            Assert.Equal("C:\\a.sys", memory.PageFile);
            Assert.Equal(32768UL, memory.MaxCapacity);
            Assert.Equal("Multi-bit ECC", memory.ErrorCorrection);
        }

        [Fact]
        public void FallsBackToMaxCapacityAndNamesAnUnknownErrorCorrection()
        {
            // Without MaxCapacityEx, 16777216 kB / 1024 gives 16384, and code 9 has no name.
            var provider = new TestProvider { MemoryArray = new Row { ["MaxCapacity"] = 16777216U, ["MemoryErrorCorrection"] = (ushort)9 } };

            var memory = (MemoryDataClass)Collect(provider).Single();

            Assert.Equal(16384UL, memory.MaxCapacity);
            Assert.Equal("No matching key found for: 9", memory.ErrorCorrection);
        }

        [Fact]
        public void NeverCallsTheCollectorWhenAQueryFails()
        {
            // The provider catches the exception and never calls the collector.
            Assert.Null(Collect(new TestProvider { QueryFails = true }));
        }

        [Fact]
        public void CollectsAnEmptyListWhenAValueDoesNotConvert()
        {
            // A failed conversion still calls the collector, but with an empty list.
            Assert.Empty(Collect(new TestProvider { FreePhysicalMemory = "n/a" }));
        }

        [Fact]
        public void SerializesUnderNumericKeysAndComparesWithoutDateTime()
        {
            var memory = (MemoryDataClass)Collect(new TestProvider()).Single();
            var json = JsonConvert.SerializeObject(memory);
            var readBack = JsonConvert.DeserializeObject<MemoryDataClass>(json);
            // Shifting DateTime by an hour must change neither equality nor the hash code.
            readBack.DateTime = memory.DateTime.AddHours(1);

            // Range(3, 8) yields keys 3 through 10.
            Assert.All(Enumerable.Range(3, 8), key => Assert.Contains("\"" + key + "\":", json));
            Assert.Equal(memory, readBack);
            Assert.Equal(memory.GetHashCode(), readBack.GetHashCode());
            Assert.NotEqual<MemoryDataClass>(memory, JsonConvert.DeserializeObject<SubMemoryDataClass>(json));
        }
    }
}
