/*
 * One drive-detect entry, compared by value across all five string properties. Equals, GetHashCode
 * and both operators use the same rule, so identical entries count as duplicates. IsIntelOem is
 * true only when Oem is "Generic", in any case.
 */
using System;

namespace BelleZo.Models
{
    public class SsdDrive : IEquatable<SsdDrive>
    {
        public string ConfigId { get; set; }

        public string ModelMarketingName { get; set; }

        public string Model { get; set; }

        public string ProductModuleName { get; set; }

        public string Oem { get; set; }

        public bool IsIntelOem()
        {
            // A null Oem is treated as empty, so the method returns false instead of throwing.
            return (this.Oem ?? "").Equals("Generic", StringComparison.OrdinalIgnoreCase);
        }

        public bool Equals(SsdDrive drive)
        {
            if (drive == null)
                return false;

            // Comparison is ordinal and case-sensitive, and a null property equals only null.
            return this.ConfigId == drive.ConfigId &&
                   this.ModelMarketingName == drive.ModelMarketingName &&
                   this.Model == drive.Model &&
                   this.ProductModuleName == drive.ProductModuleName &&
                   this.Oem == drive.Oem;
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
                return false;

            SsdDrive drive = obj as SsdDrive;
            if (drive == null)
                return false;

            return Equals(drive);
        }

        public override int GetHashCode()
        {
            // Uses the common 17/23 combining scheme and skips null properties; overflow wraps in
            // the default unchecked context. Drives that are equal always get equal hashes.
            var hash = 17;

            if (this.ConfigId != null)
                hash = hash * 23 + this.ConfigId.GetHashCode();

            if (this.ModelMarketingName != null)
                hash = hash * 23 + this.ModelMarketingName.GetHashCode();

            if (this.Model != null)
                hash = hash * 23 + this.Model.GetHashCode();

            if (this.ProductModuleName != null)
                hash = hash * 23 + this.ProductModuleName.GetHashCode();

            if (this.Oem != null)
                hash = hash * 23 + this.Oem.GetHashCode();

            return hash;
        }

        public static bool operator ==(SsdDrive drive1, SsdDrive drive2)
        {
            // Casting to object avoids calling this operator again. When either side is null,
            // Object.Equals is true only if both are null.
            if (((object)drive1) == null || ((object)drive2) == null)
                return Object.Equals(drive1, drive2);

            return drive1.Equals(drive2);
        }

        public static bool operator !=(SsdDrive drive1, SsdDrive drive2)
        {
            if (((object)drive1) == null || ((object)drive2) == null)
                return !Object.Equals(drive1, drive2);

            return !(drive1.Equals(drive2));
        }
    }
}
