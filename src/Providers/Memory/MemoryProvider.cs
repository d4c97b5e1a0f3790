/*
 * Gathers one memory snapshot per collection pass from WMI and passes it on as a MemoryDataClass
 * record. CollectNewDataClasses opens the page-file, operating-system and physical-memory-array
 * queries, then reads their first rows and the total physical memory into one record, scaling
 * sizes down in steps of 1024. Failures are logged and raised as Windows event warnings instead of
 * being thrown. The four protected virtual methods supply every WMI source used here, so a
 * subclass can override them.
 */
using System;
using System.Collections.Generic;
using IXVEVO.TouchpointAnalyticsClient.Commons;
using IXVEVO.TouchpointAnalyticsClient.Commons.LogWrapper;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Interfaces;
using IXVEVO.TouchpointAnalyticsClient.Commons.Utils;
using IXVEVO.TouchpointAnalyticsClient.DataClasses.Memory;


namespace IXVEVO.TouchpointAnalyticsClient.Providers.Memory
{
    public class MemoryProvider : Provider
    {
        public override string Name
        {
            get { return "Memory"; }
        }

        public override Type DataClassType
        {
            get { return typeof(MemoryDataClass); }
        }


        public override WindowsEventCodes DefaultErrorCode
        {
            get { return WindowsEventCodes.MemoryProviderGeneralError; }
        }

        private static readonly ILog LOG = LogManager.GetLogger(typeof(MemoryProvider));
        
        public override void CollectNewDataClasses(ProviderStateFile providerStateFile, IDataClassCollector dataClassColector)
        {
            ProviderDataQuery pageFileUsage, operatingSystem, memoryArray;
            List<MemoryDataClass> allValues;
            MemoryDataClass memoryDataClass;
            
            // If opening any of the three queries throws, the pass ends here without calling
            // CollectDataClasses, so nothing is handed to the collector.
            try
            {
                operatingSystem = GetWmiOs();
                pageFileUsage = GetWmiPfu();
                memoryArray = GetWmiPma();
            }
            catch (Exception ex)
            {
                var message = "Error while fetching values from WMI: " + ex.Message;
                LOG.Warn(message, ex);
                LogWindowsEventWarning(message, WindowsEventCodes.WmiFailedError);
                return;
            }
            allValues = new List<MemoryDataClass>();
            {
                // Only one record is built per call, and DateTime is stamped before any WMI value
                // is read.
                memoryDataClass = new MemoryDataClass();
                memoryDataClass.DateTime = DateTime.Now;

                try
                {
                    // Divides by 1024 twice in float arithmetic and truncates, e.g. 17179869184
                    // becomes 16384. This call sits inside this try, so a failure here lands in
                    // the general catch below, not the WMI catch above.
                    memoryDataClass.TotalPhysical = (long)Math.Abs(GetWmiTotalPhysicalMemory() / 1024f / 1024f);

                    // Only the first row of each query is read. If a query yields no rows, its
                    // fields keep their defaults (0 or null) and the record is still added.
                    if (pageFileUsage.MoveNext())
                    {
                        memoryDataClass.PageFile = pageFileUsage.ReadString("Name");
                        memoryDataClass.PageFileSpace = pageFileUsage.ReadLong("AllocatedBaseSize");
                    }

                    if (operatingSystem.MoveNext())
                    {
                        // These three values are divided once by 1024 and truncated, e.g. 8388608
                        // becomes 8192; AllocatedBaseSize above is stored unscaled.
                        memoryDataClass.FreePhysical = (long)Math.Abs(operatingSystem.ReadDouble("FreePhysicalMemory") / 1024d);

                        memoryDataClass.TotalVirtual = (long)Math.Abs(operatingSystem.ReadLong("TotalVirtualMemorySize") / 1024f);
                        memoryDataClass.FreeVirtual = (long)Math.Abs(operatingSystem.ReadLong("FreeVirtualMemory") / 1024f);
                    }

                    if (memoryArray.MoveNext())
                    {
                        // Tries MaxCapacityEx first, then MaxCapacity, and uses 0 if both reads
                        // throw, so a missing property never drops the record.
                        try
                        {
                            memoryDataClass.MaxCapacity = memoryArray.ReadUint("MaxCapacityEx");
                        }
                        catch (Exception)
                        {
                            try
                            {
                                memoryDataClass.MaxCapacity = memoryArray.ReadUint("MaxCapacity");
                            }
                            catch (Exception)
                            {
                                memoryDataClass.MaxCapacity = 0;
                            }
                        }

                        memoryDataClass.MaxCapacity = ConvertKbToMb(memoryDataClass.MaxCapacity);

                        // This read has no fallback: if it throws, control goes to the outer catch
                        // and the record is never added.
                        memoryDataClass.ErrorCorrection = MemoryUtil.GetMemoryErrorCorrectionMessage(memoryArray.ReadUint("MemoryErrorCorrection"));
                    }

                    
                    allValues.Add(memoryDataClass);
                }
                catch (FormatException fex)
                {
                    LOG.Error("Error parsing memory data: ", fex);
                    LogWindowsEventWarning("Error parsing memory data: " + fex.Message, WindowsEventCodes.MemoryProviderFormatError);
                }
                catch (Exception ex)
                {
                    LOG.Error("Error fetching Memory data: ", ex);
                    LogWindowsEventWarning("Error parsing memory data: " + ex.Message, WindowsEventCodes.MemoryProviderUnknownError);
                }
            }

            CollectDataClasses(allValues, dataClassColector);
        }

        /// <summary>
        /// Integer division truncates, e.g. 33554432 becomes 32768 and 1023 becomes 0. Because the
        /// value is unsigned, only 0 takes the &lt;= 0 branch.
        /// </summary>
        private ulong ConvertKbToMb(ulong valueInKb)
        {
            ulong MaxCapacity = 0;

            try
            {
                if (valueInKb <= 0)
                {
                    MaxCapacity = 0;
                }
                else
                {
                    MaxCapacity = valueInKb / 1024;
                }
            }
            catch (Exception Ex)
            {
                string message = "Error while converting value of MaxCapacity from kb to mb: " + Ex.Message;
                LOG.Warn(message, Ex);
                LogWindowsEventWarning(message, WindowsEventCodes.MemoryProviderGeneralError);
                MaxCapacity = 0;
            }
            return MaxCapacity;
        }

        protected virtual ProviderDataQuery GetWmiPfu()
        { 
           return new ProviderDataQuery("SELECT * FROM Win32_PageFileUsage");
        }

        protected virtual ProviderDataQuery GetWmiOs()
        {
            return new ProviderDataQuery("SELECT * FROM Win32_OperatingSystem");
        }

        protected virtual long GetWmiTotalPhysicalMemory()
        {
            return WmiUtils.GetSingleWmiValue<long>("root\\cimv2:Win32_ComputerSystem", "TotalPhysicalMemory");
        }

        protected virtual ProviderDataQuery GetWmiPma()
        {
            return new ProviderDataQuery("SELECT * FROM Win32_PhysicalMemoryArray");
        }
    }
}
