/*
 * Groups drive-detect entries by model name. Keys are upper-cased with the invariant culture, so
 * lookups ignore case. Entries may share a model if their config ids differ.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BelleZo.Models
{
    public class SsdDriveData
    {
        private readonly Dictionary<string, List<SsdDrive>> _data;

        public void AddDrive(SsdDrive drive)
        {
            var upperCaseModel = drive.Model.ToUpperInvariant();

            if (_data.ContainsKey(upperCaseModel))
            {
                var list = _data[upperCaseModel];

                // Ensure this new one can be distinguished from matches
                var matchedDrive = list.FirstOrDefault(d =>
                    d.ConfigId == drive.ConfigId);

                // The != operator compares by value, so re-adding an identical entry passes and is
                // stored twice. A different entry with the same config id throws.
                if (matchedDrive != null && drive != matchedDrive)
                    throw new Exception("Cannot distinguish between " + matchedDrive.Model + "." + matchedDrive.ConfigId + " and " + drive.Model + "." + drive.ConfigId);

                list.Add(drive);
                return;
            }

            _data.Add(upperCaseModel, new List<SsdDrive>() { drive });
        }

        public ReadOnlyCollection<SsdDrive> GetDrives(string model)
        {
            var upperCaseModel = model.ToUpperInvariant();
            // An unknown model returns null, not an empty collection. The read-only wrapper still
            // shows entries added to the list later.
            if (!_data.ContainsKey(upperCaseModel))
                return null;

            return new ReadOnlyCollection<SsdDrive>(_data[upperCaseModel]);
        }

        public SsdDriveData()
        {
            this._data = new Dictionary<string, List<SsdDrive>>();
        }
    }
}
