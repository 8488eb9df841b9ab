using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Intel.DSA.CrossCommonCore.Models
{
    /// <summary>
    /// Contains and Remove compare by reference, because OsDetails does not override Equals.
    /// </summary>
    public class OsDetailsCollection : ICollection<OsDetails>
    {
        protected List<OsDetails> _osList;
        public int Count { get => _osList.Count; }
        public bool IsReadOnly { get => false; }
        /// <summary>
        /// No duplicate check here. Only AddCollection filters by DSA ID.
        /// </summary>
        public void Add(OsDetails item) => _osList.Add(item);
        public void AddRange(OsDetailsCollection items)
        {
            if (items != null)
            {
                // ToList takes a snapshot first, so AddRange(this) does not modify the list while
                // enumerating it.
                AddRange(items.ToList());
            }
        }
        public void AddRange(List<OsDetails> items)
        {
            // A null list throws. Only the collection overload ignores null.
            foreach (OsDetails entry in items)
            {
                Add(entry);
            }
        }
        public void Clear() => _osList.Clear();
        public bool Contains(OsDetails item) => _osList.Contains(item);
        public void CopyTo(OsDetails[] array, int arrayIndex) => _osList.CopyTo(array, arrayIndex);
        public IEnumerator<OsDetails> GetEnumerator() => _osList.GetEnumerator();
        public bool Remove(OsDetails item) => _osList.Remove(item);
        IEnumerator IEnumerable.GetEnumerator() => _osList.GetEnumerator();
        public OsDetails this[int index] { get { return _osList[index]; } set { _osList[index] = value; } }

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

        /// <summary>
        /// Unlike the other constructors, this one copies each entry through the OsDetails copy
        /// constructor. It does not chain to this(), so it creates the list itself.
        /// </summary>
        public OsDetailsCollection(OsDetailsCollection osDetailsCollection)
        {
            _osList = new List<OsDetails>();

            foreach (OsDetails item in osDetailsCollection)
            {
                _osList.Add(new OsDetails(item));
            }
        }

        /// <summary>
        /// Method to check if there's at least one OsDetails with a specified DSA ID
        /// </summary>
        /// <param name="dsaId">The DSA ID to check</param>
        /// <returns>True if found, false if not found</returns>
        public bool ContainsId (string dsaId)
        {
            // A null dsaId matches entries whose DsaId is null.
            return _osList.Where(o => o.DsaId == dsaId).ToList().Count > 0;
        }

        /// <summary>
        /// Method to find the OsDetails that have a specified DSA ID
        /// </summary>
        /// <param name="dsaId">The DSA ID to find</param>
        /// <returns>An OsDetails with the specified DSA ID</returns>
        public OsDetails FindByDsaId (string dsaId)
        {
            return _osList.FirstOrDefault(o => o.DsaId == dsaId);
        }

        /// <summary>
        /// Method to find the OsDetails that have a specified Intel ID
        /// </summary>
        /// <param name="intelId">The Intel ID to find</param>
        /// <returns>An OsDetails with the matching Intel ID</returns>
        public OsDetails FindByIntelId(string intelId)
        {
            // Throws InvalidOperationException if two entries share the Intel ID, and returns null
            // if none has it.
            return _osList.SingleOrDefault(o => o.IntelId == intelId);
        }

        /// <summary>
        /// Method to add an OsDetailsCollection to the current OsDetails collection
        /// This method iterates through the collection being added to make sure that there are no
        /// duplicate entries with the same DSA ID before adding to the current list.
        /// </summary>
        /// <param name="addList">The OsDetailsCollection to add to this OsDetailsCollection</param>
        /// <returns></returns>
        public bool AddCollection (OsDetailsCollection addList)
        {
            // Entries are added by reference, not copied. ContainsId checks the growing list, so
            // when addList itself repeats a DSA ID only its first entry is added. A null addList
            // throws.
            bool newEntryAdded = false;
            //check to see if we need to do anything
            if (addList.Count > 0)
            {
                //loop through the collection to add the OsDetails
                foreach (OsDetails addOsDetails in addList)
                {
                    //Check to make sure the OsDetails with the current DSA ID isn't in the collection
                    if (!ContainsId(addOsDetails.DsaId))
                    {
                        Add(addOsDetails);
                        newEntryAdded = true;
                    }
                }
            }
            return newEntryAdded;
        }

        /// <summary>
        /// Method to remove an OsDetailsCollection from the current OsDetailsCollection
        /// This method loops though each OsDetails in the collection to remove. If a bad ID
        /// is provided in the OsDetailsCollection to be removed the program will remove any
        /// matching DSA ID and continue working through the list.
        /// </summary>
        /// <param name="removeList">The OsDetailsCollection with OsDetails to remove from the current collection</param>
        /// <returns></returns>
        public bool RemoveCollection (OsDetailsCollection removeList)
        {
            // Removes at most one entry per item in removeList, the first with that DSA ID. Other
            // entries sharing the ID stay. Returns false for an empty removeList.
            bool entryWasRemoved = false;
            //check to see if we need to do anything
            if (removeList.Count > 0)
            {
                //Loop through each OsDetails in the collection to remove
                foreach (OsDetails removeOsDetails in removeList)
                {
                    //Check to see if the DSA ID for the OsDetails to remove
                    //Is found in the current list.
                    if(ContainsId(removeOsDetails.DsaId))
                    {
                        //Find the OsDetails with the current DSA ID in the list & remove it
                        Remove(FindByDsaId(removeOsDetails.DsaId));
                        entryWasRemoved = true;
                    }
                }
            }

            return entryWasRemoved;
        }
    }
}
