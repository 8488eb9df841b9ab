/*
 * Describes operating systems and keeps them in a list-backed collection that can be merged and
 * trimmed by DsaId. OsDetails carries one system's ids, version, build range and flags.
 * OsDetailsCollection forwards the ICollection members to its list and adds id lookups.
 * OsDetailsFile wraps one collection as OperatingSystems. AddCollection and RemoveCollection use
 * ContainsId and FindByDsaId, so they treat DsaId as the key, although Add itself accepts
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DSAShared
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
        public List<List<string>> ExpandsWith { get; set; }
        public List<string> ExpandsTo { get; set; }

        /// <summary>
        /// The hash covers only DsaId, CanMatch, Version, BuildMin, BuildMax, Is64Bit and IsServer,
        /// so entries that differ only in Name, IntelId, EpmId or the lists hash alike.
        /// Interpolation writes null values as empty text, so a null Version and an empty Version
        /// give the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            return $"{DsaId}{CanMatch}{Version}{BuildMin}{BuildMax}{Is64Bit}{IsServer}".GetHashCode();
        }
    }

    public class OsDetailsCollection : ICollection<OsDetails>
    {
        /// <summary>
        /// Every constructor chains to the parameterless one, which creates this list, so it is
        /// never null after construction; it is protected so subclasses work on the same list.
        /// </summary>
        protected List<OsDetails> _osList;

        public int Count => _osList.Count;
        public bool IsReadOnly => false;

        public OsDetails this[int index]
        {
            get => _osList[index];
            set => _osList[index] = value;
        }

        public void Add(OsDetails item)
        {
            _osList.Add(item);
        }

        public void AddRange(OsDetailsCollection items)
        {
            // A null collection is ignored rather than throwing.
            if (items != null)
            {
                AddRange(items.ToList());
            }
        }

        public void AddRange(List<OsDetails> items)
        {
            foreach (OsDetails item in items)
            {
                Add(item);
            }
        }

        public void Clear()
        {
            _osList.Clear();
        }

        /// <summary>
        /// Uses List.Contains, which falls back to reference equality because OsDetails overrides
        /// no Equals, so a separate instance with identical values is not found.
        /// </summary>
        public bool Contains(OsDetails item)
        {
            return _osList.Contains(item);
        }

        public void CopyTo(OsDetails[] array, int arrayIndex)
        {
            _osList.CopyTo(array, arrayIndex);
        }

        public IEnumerator<OsDetails> GetEnumerator()
        {
            return _osList.GetEnumerator();
        }

        public bool Remove(OsDetails item)
        {
            return _osList.Remove(item);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _osList.GetEnumerator();
        }

        public OsDetailsCollection()
        {
            _osList = new List<OsDetails>();
        }

        public OsDetailsCollection(OsDetails item) : this()
        {
            Add(item);
        }

        public OsDetailsCollection(List<OsDetails> items) : this()
        {
            AddRange(items);
        }

        public OsDetailsCollection(OsDetailsCollection items) : this()
        {
            AddRange(items);
        }

        /// <summary>
        /// True when any entry has exactly this DsaId under ordinal string equality; a null id
        /// matches entries whose DsaId is null.
        /// </summary>
        public bool ContainsId(string dsaId)
        {
            return _osList.Where(o => o.DsaId == dsaId).ToList().Count > 0;
        }

        /// <summary>
        /// Single throws InvalidOperationException when no entry, or more than one entry, has the
        /// id, so call ContainsId first when the id may be absent.
        /// </summary>
        public OsDetails FindByDsaId(string dsaId)
        {
            return _osList.Single(o => o.DsaId == dsaId);
        }

        /// <summary>
        /// Same rule as FindByDsaId, keyed by IntelId.
        /// </summary>
        public OsDetails FindByIntelId(string intelId)
        {
            return _osList.Single(o => o.IntelId == intelId);
        }

        /// <summary>
        /// Adds each entry of addList whose DsaId is not yet present and returns true if at least
        /// one was added. ContainsId sees entries added earlier in the loop, so if addList holds
        /// two entries with DsaId "a", only the first is added. addList must not be null.
        /// </summary>
        public bool AddCollection(OsDetailsCollection addList)
        {
            bool addedNew = false;
            if (addList.Count > 0)
            {
                foreach (OsDetails os in addList)
                {
                    if (!ContainsId(os.DsaId))
                    {
                        Add(os);
                        addedNew = true;
                    }
                }
            }
            return addedNew;
        }

        /// <summary>
        /// For each entry of removeList, removes the entry here that has the same DsaId, which need
        /// not be the same instance. Returns true if any entry was removed. FindByDsaId throws if
        /// two entries here share that id.
        /// </summary>
        public bool RemoveCollection(OsDetailsCollection removeList)
        {
            bool removedItems = false;
            if (removeList.Count > 0)
            {
                foreach (OsDetails os in removeList)
                {
                    if (ContainsId(os.DsaId))
                    {
                        Remove(FindByDsaId(os.DsaId));
                        removedItems = true;
                    }
                }
            }
            return removedItems;
        }
    }

    public class OsDetailsFile
    {
        public OsDetailsCollection OperatingSystems { get; set; }

        public OsDetailsFile() { }

        /// <summary>
        /// Keeps the given collection by reference; the parameterless constructor leaves
        /// OperatingSystems null.
        /// </summary>
        public OsDetailsFile(OsDetailsCollection operatingSystems)
        {
            OperatingSystems = operatingSystems;
        }
    }
}
