/*
 * Holds the data for one available update in a serializable form with private setters, built by
 * one of two internal constructors. One constructor takes a software configuration whose
 * PickedFile has been chosen, plus the version texts, localized release date and download state
 * that the caller computed. The other copies every field from a MutableUpdate.
 * EncodedPreDownloadMessageContent is an HTML-encoded view of the pre-download message and is not
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace BelleZo.Models
{
    [DataContract]
    public class Update
    {
        [DataMember]
        public int Id { get; private set; }

        [DataMember]
        public string GroupId { get; private set; }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public string Description { get; private set; }

        [DataMember]
        public string Version { get; private set; }

        [DataMember]
        public long Size { get; private set; }

        [DataMember]
        public string ReleaseDate { get; private set; }

        [DataMember]
        public bool IsDownloaded { get; private set; }

        [DataMember]
        public bool IsBlocked { get; private set; }

        [DataMember]
        public bool ShowGraphicsOptIn { get; private set; }

        [DataMember]
        public bool IsSsdFirmwareUpdate { get; private set; }

        [DataMember]
        public bool IsIgccUpdate { get; private set; }

        [DataMember]
        public bool ShowMessagePreInstall { get; private set; }

        [DataMember]
        public string PreInstallMessage { get; private set; }

        [DataMember]
        public bool ShowMessagePreDownload { get; private set; }

        [DataMember]
        public string PreDownloadMessageContent { get; private set; }

        [IgnoreDataMember]
        public string EncodedPreDownloadMessageContent
        {
            // Encodes on each read with HttpUtility.HtmlEncode, so markup characters such as < and
            // & in the message come back as entities for display in HTML.
            get
            {
                return HttpUtility.HtmlEncode(PreDownloadMessageContent);
            }
        }

        [DataMember]
        public bool RequirePreInstallOptIn { get; private set; }

        [DataMember]
        public string LaunchMessage { get; private set; }

        [DataMember]
        public string DownloadUrl { get; private set; }

        [DataMember]
        public string VersionNoMask { get; private set; }

        [DataMember]
        public string ExtendedDetails { get; private set; }

        [DataMember]
        public List<string> AssociatedIdentifiers { get; private set; }

        [DataMember]
        public bool IsHidden { get; private set; }

        [DataMember]
        public string HiddenDuration { get; private set; }

        [DataMember]
        public string HiddenUntil { get; private set; }

        [DataMember]
        public string PackageUrl { get; private set; }
        /// <summary>
        /// configuration.PickedFile must be set, because Size and DownloadUrl come from it and a
        /// null PickedFile throws NullReferenceException. PackageUrl is the configuration's own Url
        /// and Description is its Details. The blocking, hiding, opt-in and message fields keep
        /// their defaults of false or null.
        /// </summary>
        internal Update(SoftwareConfiguration configuration, string version, string versionNoMask, string localizedReleaseDate, bool isDownloaded)
        {
            Id = configuration.Id;
            GroupId = configuration.GroupId;
            Name = configuration.Name;
            Description = configuration.Details;
            Version = version;
            Size = configuration.PickedFile.Size;
            ReleaseDate = localizedReleaseDate;
            IsDownloaded = isDownloaded;
            DownloadUrl = configuration.PickedFile.Url;
            VersionNoMask = versionNoMask;
            ExtendedDetails = configuration.ExtendedDetails;
            // Starts empty here; only the MutableUpdate constructor sets it from a source.
            AssociatedIdentifiers = new List<string>();
            PackageUrl = configuration.Url;
        }

        internal Update(MutableUpdate mutableUpdate)
        {
            // A null source leaves every member at its default, so Id is 0 and all strings are
            // null, rather than throwing.
            if (mutableUpdate == null) return;

            // Copies all fields, including those the configuration constructor leaves at defaults,
            // such as IsBlocked, IsHidden and the message fields.
            Id = mutableUpdate.Id;
            GroupId = mutableUpdate.GroupId;
            Name = mutableUpdate.Name;
            Description = mutableUpdate.Description;
            Version = mutableUpdate.Version;
            Size = mutableUpdate.Size;
            ReleaseDate = mutableUpdate.ReleaseDate;
            IsDownloaded = mutableUpdate.IsDownloaded;
            IsBlocked = mutableUpdate.IsBlocked;
            ShowGraphicsOptIn = mutableUpdate.ShowGraphicsOptIn;
            IsSsdFirmwareUpdate = mutableUpdate.IsSsdFirmwareUpdate;
            IsIgccUpdate = mutableUpdate.IsIgccUpdate;
            ShowMessagePreInstall = mutableUpdate.ShowMessagePreInstall;
            PreInstallMessage = mutableUpdate.PreInstallMessage;
            ShowMessagePreDownload = mutableUpdate.ShowMessagePreDownload;
            PreDownloadMessageContent = mutableUpdate.PreDownloadMessageContent;
            RequirePreInstallOptIn = mutableUpdate.RequirePreInstallOptIn;
            LaunchMessage = mutableUpdate.LaunchMessage;
            DownloadUrl = mutableUpdate.DownloadUrl;
            VersionNoMask = mutableUpdate.VersionNoMask;
            ExtendedDetails = mutableUpdate.ExtendedDetails;
            AssociatedIdentifiers = mutableUpdate.AssociatedIdentifiers;
            IsHidden = mutableUpdate.IsHidden;
            HiddenDuration = mutableUpdate.HiddenDuration;
            HiddenUntil = mutableUpdate.HiddenUntil;
            PackageUrl = mutableUpdate.PackageUrl;
        }
    }
}
