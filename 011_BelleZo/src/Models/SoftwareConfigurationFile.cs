/*
 * Describes one downloadable file: its URL, hash, size and the operating system ids it serves. The
 * file name and file type are derived from the URL on each read.
 */
using Intel.DSA.CommonCore.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace BelleZo.Models
{
    [DataContract]
    public class SoftwareConfigurationFile
    {
        public string Name
        {
            get
            {
                if (Url == null)
                {
                    return null;
                }
                try
                {
                    Uri uri = new Uri(Url);
                    return uri.Segments.Last();
                }
                catch { return null; }
            }
        }

        [DataMember]
        public string Url { get; internal set; }

        [DataMember]
        public string Hash { get; internal set; }

        [DataMember]
        public long Size { get; internal set; }

        [DataMember]
        public List<string> OperatingSystems { get; private set; }
        /// <summary>
        /// Checks the suffix ignoring case, so "SETUP.EXE" is Exe; a null Name or any other
        /// extension is Unsupported. Each check reads Name again, which parses Url again.
        /// </summary>
        public FileExtensionType FileExtension
        {
            get
            {
                if (Name == null)
                {
                    return FileExtensionType.Unsupported;
                }
                else if (Name.EndsWith(@".exe", true, CultureInfo.InvariantCulture))
                {
                    return FileExtensionType.Exe;
                }
                else if (Name.EndsWith(@".msi", true, CultureInfo.InvariantCulture))
                {
                    return FileExtensionType.Msi;
                }
                else if (Name.EndsWith(@".zip", true, CultureInfo.InvariantCulture))
                {
                    return FileExtensionType.Zip;
                }
                else if (Name.EndsWith(@".xml", true, CultureInfo.InvariantCulture))
                {
                    return FileExtensionType.Xml;
                }
                return FileExtensionType.Unsupported;
            }

        }

        public SoftwareConfigurationFile()
        {
            OperatingSystems = new List<string>();
        }
    }
}
