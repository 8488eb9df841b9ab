using System;
using System.Collections.Generic;
using System.Linq;
using BelleZo.Models;

namespace BelleZo.Controllers
{
    /// <summary>
    /// The history of the installs made through DSA, newest first, handed to the web client a page at a time.
    /// </summary>
    public class InstallHistoryController
    {
        private readonly List<InstallHistoryEntry> _entries = new List<InstallHistoryEntry>();

        /// <summary>
        /// Gets the first page of the install history.
        /// </summary>
        /// <param name="pageSize">The number of entries in a page; 0 or less gives all of them on one page.</param>
        /// <param name="totalPages">The number of pages the whole history fills.</param>
        /// <returns>The entries of the first page.</returns>
        public List<InstallHistoryEntry> GetInstallHistoryEntries(int pageSize, out int totalPages)
        {
            lock (_entries)
            {
                if (pageSize <= 0)
                {
                    totalPages = _entries.Count > 0 ? 1 : 0;
                    return _entries.ToList();
                }

                totalPages = (int)Math.Ceiling(_entries.Count / (double)pageSize);
                return _entries.Take(pageSize).ToList();
            }
        }

        /// <summary>
        /// Empties the history, for unit tests.
        /// </summary>
        public void TestInitialize()
        {
            lock (_entries)
            {
                _entries.Clear();
            }
        }
    }
}
