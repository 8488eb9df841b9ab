/*
 * Serves a fixed, built-in operating-system list and supports nothing else: the version details
 * and version URI members throw NotSupportedException. The list is a static field, so every call
 * and every instance of this class share the same list object.
 */
using System;
using System.Collections.Generic;
using BelleZo.Interfaces;
using BelleZo.Models;
using BelleZo.WcfModels;

namespace BelleZo.Controllers.Network
{
    public class ConfigurationFallbackController : IConfiguration
    {
        public List<DownloadCenterOperatingSystem> GetOperatingSystems()
        {
            // No copy is made, so a caller that adds or removes entries changes the list seen by
            // all later callers. There are 13 entries: 10 desktop records, a 32-bit and a 64-bit
            // one for each of five releases, plus 3 server records that are all 64-bit.
            return _operatingSystems;
        }

        public DsaVersionDetails GetVersion()
        {
            // Both version members throw unconditionally, so this class cannot serve anywhere
            // version data is needed.
            throw new NotSupportedException();
        }

        public Uri GetVersionUri()
        {
            throw new NotSupportedException();
        }

        /* Operating Systems */
        private static readonly List<DownloadCenterOperatingSystem> _operatingSystems = new List<DownloadCenterOperatingSystem>
        {
            new DownloadCenterOperatingSystem { Is64Bit = false, IsServer = false, Version = "6.3", Id = 75237, Name = "Windows® 8.1, 32-bit*" },
            new DownloadCenterOperatingSystem { Is64Bit = true,  IsServer = false, Version = "6.3", Id = 75941, Name = "Windows® 8.1, 64-bit*" },
            new DownloadCenterOperatingSystem { Is64Bit = false, IsServer = false, Version = "6.0", Id = 42031, Name = "Windows® Vista, 32-bit*" },
            new DownloadCenterOperatingSystem { Is64Bit = true,  IsServer = false, Version = "6.0", Id = 42016, Name = "Windows® Vista, 64-bit*" },
            new DownloadCenterOperatingSystem { Is64Bit = false, IsServer = false, Version = "6.2", Id = 66975, Name = "Windows® 8, 32-bit*" },
            new DownloadCenterOperatingSystem { Is64Bit = true,  IsServer = false, Version = "6.2", Id = 66976, Name = "Windows® 8, 64-bit*" },
            new DownloadCenterOperatingSystem { Is64Bit = false, IsServer = false, Version = "6.1", Id = 42655, Name = "Windows® 7, 32-bit*" },
            new DownloadCenterOperatingSystem { Is64Bit = true,  IsServer = false, Version = "6.1", Id = 42656, Name = "Windows® 7, 64-bit*" },
            new DownloadCenterOperatingSystem { Is64Bit = false, IsServer = false, Version = "10.0",Id = 88001, Name = "Windows® 10, 32-bit*" },
            new DownloadCenterOperatingSystem { Is64Bit = true,  IsServer = false, Version = "10.0",Id = 88002, Name = "Windows® 10, 64-bit*" },
            new DownloadCenterOperatingSystem { Is64Bit = true,  IsServer = true,  Version = "6.0", Id = 66857, Name = "Windows® Server 2008 R2*" },
            new DownloadCenterOperatingSystem { Is64Bit = true,  IsServer = true,  Version = "6.2", Id = 78186, Name = "Windows® Server 2012*" },
            new DownloadCenterOperatingSystem { Is64Bit = true,  IsServer = true,  Version = "6.3", Id = 77654, Name = "Windows® Server 2012 R2*" },
        };
    }
}
