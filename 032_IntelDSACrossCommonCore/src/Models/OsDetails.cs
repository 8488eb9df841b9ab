/*
 * Holds one operating system's matching data. The copy constructor duplicates every string and
 * nested list, so a copy shares no list instances with its source, and the hash code is computed
 * from the matching fields only.
 */
using System.Collections.Generic;

namespace Intel.DSA.CrossCommonCore.Models
{
    public class OsDetails
    {
        public string Name { get; set; }
        public string DsaId { get; set; }
        public bool? CanMatch { get; set; }
        public string Version { get; set; }
        public uint? BuildMin { get; set; }
        public uint? BuildMax { get; set; }
        public bool? Is64Bit { get; set; }
        public bool? IsServer { get; set; }
        public string IntelId { get; set; }
        public string EpmId { get; set; }
        public List<string> ExcludedBy { get; set; }
        /// <summary>
        /// A list of lists; the copy constructor duplicates both levels.
        /// </summary>
        public List<List<string>> ExpandsWith { get; set; }
        public List<string> ExpandsTo { get; set; }

        /// <summary>
        /// Constructor for OsDetails
        /// </summary>
        public OsDetails()
        {
        }

        /// <summary>
        /// Copy constructor for OsDetails
        /// </summary>
        /// <param name="osDetails"></param>
        public OsDetails(OsDetails osDetails)
        {
            // Null strings stay null; string.Copy is called only on non-null values because it
            // rejects null.
            Name = osDetails.Name != null ? string.Copy(osDetails.Name) : null;
            DsaId = osDetails.DsaId != null ? string.Copy(osDetails.DsaId) : null;
            CanMatch = osDetails.CanMatch;
            Version = osDetails.Version != null ? string.Copy(osDetails.Version) : null;
            BuildMin = osDetails.BuildMin;
            BuildMax = osDetails.BuildMax;
            Is64Bit = osDetails.Is64Bit;
            IsServer = osDetails.IsServer;
            IntelId = osDetails.IntelId != null ? string.Copy(osDetails.IntelId) : null;
            EpmId = osDetails.EpmId != null ? string.Copy(osDetails.EpmId) : null;

            // A null list stays null and an empty one becomes a new empty list, so the copy keeps
            // the source's null-versus-empty distinction.
            if (osDetails.ExcludedBy != null)
            {
                ExcludedBy = new List<string>();
                foreach (string id in osDetails.ExcludedBy)
                {
                    ExcludedBy.Add(string.Copy(id));
                }
            }

            if (osDetails.ExpandsWith != null)
            {
                ExpandsWith = new List<List<string>>();
                // Each inner list is copied into a fresh list before it is added, so changing the
                // copy's groups leaves the source untouched.
                foreach (List<string> expandsWithList in osDetails.ExpandsWith)
                {
                    List<string> copyList = new List<string>();
                    foreach (string id in expandsWithList)
                    {
                        copyList.Add(string.Copy(id));
                    }
                    ExpandsWith.Add(copyList);
                }
            }

            if (osDetails.ExpandsTo != null)
            {
                ExpandsTo = new List<string>();
                foreach (string id in osDetails.ExpandsTo)
                {
                    ExpandsTo.Add(string.Copy(id));
                }
            }
        }

        // The hashcode is built from the DSA ID and the matching properties of the operating system.
        public override int GetHashCode()
        {
            // Name, IntelId, EpmId and the three lists do not affect the hash. Null fields render
            // as empty text, so DsaId "a", CanMatch true and BuildMin 100, with all other fields
            // null, hash the string "aTrue100".
            return $"{DsaId}{CanMatch}{Version}{BuildMin}{BuildMax}{Is64Bit}{IsServer}".GetHashCode();
        }
    }
}
