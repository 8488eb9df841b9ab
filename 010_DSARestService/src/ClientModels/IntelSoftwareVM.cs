/*
 * Plain settable record of one item's name, version, size, install date and record id.
 */
using System;

namespace DSARestService.ClientModels
{
	public class IntelSoftwareVM
	{
		public string Name { get; set; }
		public string Version { get; set; }

		public long Size { get; set; }

		public string InstallDate { get; set; }
		public int RecordId { get; set; }
	}
}
