/*
 * Holds, as settable properties with no logic or checks, the fields that describe one available
 * update: ids, text, size, links and several flags.
 */
using System;

namespace DSARestService.ClientModels
{
	public class AvailableUpdateVM
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public string Version { get; set; }
		/// <summary>
		/// Dates are plain strings here, so their format is whatever the producer writes.
		/// </summary>
		public string ReleaseDate { get; set; }
		public long FileSize { get; set; }
		public string Description { get; set; }
		public bool UpdateAllowed { get; set; }
		public bool Is4Id { get; set; }
		public bool IsBlockedByDependency { get; set; }
		public bool PreviouslyDownloaded { get; set; }
		public bool ShowMessagePreInstall { get; set; }
		public string PreInstallMessage { get; set; }
		public bool RequirePreInstallOptIn { get; set; }
		public int LearnMoreRecordId { get; set; }
		public string DownloadUrl { get; set; }
		public string DcRecordUrl { get; set; }
		public bool IsRecentlyInstalled { get; set; }
		public string RecentInstallDate { get; set; }
	}
}
