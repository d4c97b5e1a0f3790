/*
 * Holds one memory snapshot as a serializable record whose eight figures carry short numeric JSON
 * keys. Value equality, hashing and the text form are all built over those same figures. DateTime
 * is left out of all three, and ClassVersion appears only in the text form, so two snapshots taken
 * at different times with identical figures compare equal and hash alike.
 */
using Newtonsoft.Json;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects;
using IXVEVO.TouchpointAnalyticsClient.Commons.Objects.Attributes;
using System;

namespace IXVEVO.TouchpointAnalyticsClient.DataClasses.Memory
{
    [DataClassKey("7.8")]
    public class MemoryDataClass : DataClass
    {
        public override string ClassVersion => "1.4";

        public override DateTime DateTime { get; set; }

        [JsonProperty("3")]
        public long TotalPhysical { get; set; }

        [JsonProperty("4")]
        public long FreePhysical { get; set; }

        [JsonProperty("5")]
        public long TotalVirtual { get; set; }

        [JsonProperty("6")]
        public long FreeVirtual { get; set; }

        [JsonProperty("7")]
        public long PageFileSpace { get; set; }

        [JsonProperty("8")]
        public string PageFile { get; set; }

        [JsonProperty("9")]
        public ulong MaxCapacity { get; set; }

        [JsonProperty("10")]
        public string ErrorCorrection { get; set; }

        /// <summary>
        /// Joins the version and every figure with commas, in declaration order; a null PageFile or
        /// ErrorCorrection prints as an empty slot between commas.
        /// </summary>
        public override string ToString()
        {
            return ClassVersion + ", " + TotalPhysical + ", " + FreePhysical + ", "
                + TotalVirtual + ", " + FreeVirtual + ", " + PageFileSpace + ", "
                + PageFile + ", " + MaxCapacity + ", " + ErrorCorrection;
        }

        protected bool Equals(MemoryDataClass other)
        {
            return TotalPhysical == other.TotalPhysical && FreePhysical == other.FreePhysical && TotalVirtual == other.TotalVirtual && FreeVirtual == other.FreeVirtual && PageFileSpace == other.PageFileSpace && string.Equals(PageFile, other.PageFile) && MaxCapacity == other.MaxCapacity && string.Equals(ErrorCorrection, other.ErrorCorrection);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly, so an instance of a derived type never equals
            // a MemoryDataClass, even with the same figures.
            if (obj.GetType() != GetType()) return false;
            return Equals((MemoryDataClass)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Folds in the same eight fields that Equals compares, multiplying by 397 and
                // XOR-ing each in turn. Unchecked lets the products wrap instead of throwing. Null
                // strings contribute 0, which keeps the hash consistent with the null-tolerant
                // string.Equals.
                var hashCode = TotalPhysical.GetHashCode();
                hashCode = (hashCode * 397) ^ FreePhysical.GetHashCode();
                hashCode = (hashCode * 397) ^ TotalVirtual.GetHashCode();
                hashCode = (hashCode * 397) ^ FreeVirtual.GetHashCode();
                hashCode = (hashCode * 397) ^ PageFileSpace.GetHashCode();
                hashCode = (hashCode * 397) ^ (PageFile != null ? PageFile.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ MaxCapacity.GetHashCode();
                hashCode = (hashCode * 397) ^ (ErrorCorrection != null ? ErrorCorrection.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
