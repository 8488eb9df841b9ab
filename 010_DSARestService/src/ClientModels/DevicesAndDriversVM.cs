/*
 * Nests plain data holders: a top object maps keys to categories, each category holds a list of
 * device entries, and each entry carries two string-to-string property maps.
 */
using System.Collections.Generic;

namespace DSARestService.ClientModels
{
	public class DevicesAndDriversVM
	{
        /// <summary>
        /// Each constructor here creates its collections empty, so callers can add entries at once;
        /// the public setters can still swap in null.
        /// </summary>
        public DevicesAndDriversVM()
        {
            Categories = new Dictionary<string, CategoryVM>();
        }
        public Dictionary<string, CategoryVM> Categories { get; set; }

	}

	public class CategoryVM
	{
		public string CategoryName { get; set; }
		public List<DeviceAndDriverVM> DevicesAndDrivers { get; set; }

        public CategoryVM()
        {
            DevicesAndDrivers = new List<DeviceAndDriverVM>();
        }
	}

	public class DeviceAndDriverVM
	{
		public bool HasUpdate { get; set; }
		public bool UpdateAllowed { get; set; }
		public int UpdateRecordId { get; set; }
		public string DeviceName { get; set; }
		public Dictionary<string, string> DriverProperties { get; set; }
		public Dictionary<string, string> DeviceProperties { get; set; }

        public DeviceAndDriverVM()
        {
            DriverProperties = new Dictionary<string, string>();
            DeviceProperties = new Dictionary<string, string>();
        }
	}
}
