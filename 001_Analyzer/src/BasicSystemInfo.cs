using System;
using Intel.SUR.Common;
using System.Management;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32;

namespace Analyzer
{
    /// <summary>
    /// Gathers a small set of system values once, in the constructor. ToString renders them as
    /// key=value lines, which createFileHeader copies into the plist header.
    /// </summary>
    class BasicSystemInfo
    {
        //Provides minimal system information that is used by various modules.
        //To add more system information, use dtSysInfo which makes more detailed calls and provides a more complete picture.
        //This avoids replication of code in multiple places
        
        #region Variables
        internal string baseUTCOffset_sec = "";         //dt2       
        internal string locale = "";                    //dt2       Culture(Country and Language) installed on the device
        internal string OS_version = "";                //dt2       Windows OS Version e.g. 6.1.7600.0        
        internal string OS_servicePack = "";            //sst1      Includes OS Service Pack and Installed Graphics Adapter among the things
        internal ulong RAM_installed = 0;               //sst1      Installed physical RAM 
        internal string defaultBrowser = "n/a";         //sst6      Registry information about what is your browser
        
        /// <summary>
        /// These are static, so every instance shares them. GetDiskData and GetMemoryData reset and
        /// refill them, and the last call wins. They stay 0 unless the CARE flag is set.
        /// </summary>
        internal static double DiskSizeinMB, FreeDiskSizeinMB, PercentDiskTime; // sst4
        internal static double PhysicalMemorySize, FreeMemorySize; // sst4
        internal static double MemoryPagesPerSec, MemoryCacheByes, MemoryCacheByesPeak;

        // WMI access requires a using(){} closure for cleanup
        internal const double MegaByte = 1024 * 1024;
        
        //Not used as can be guessed from the names, this is available freely available from WindowsOperatingSystem.ServicePack Microsoft.PowerShell.Commands.WmiObject
        internal const string ServicePack = "NotAvailable";

        #endregion

        public BasicSystemInfo()
        {
            // The first failure skips every later assignment, so those fields keep their initial
            // "", 0 or "n/a". The exception is only logged, so construction never throws.
            try
            {
                // The offset includes any daylight saving in effect now, e.g. a zone five hours
                // behind UTC gives "-18000".
                TimeSpan utcOffset_Sec = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now.ToLocalTime());
                baseUTCOffset_sec = utcOffset_Sec.TotalSeconds.ToString(); //utcOffset_Sec is the difference in seconds between the server time and UTC time
                
                locale = CultureOps.InstalledLocalCulture.ToString();
                OS_version = Environment.OSVersion.Version.ToString();
                // Two values share one field, e.g. "GFX:<adapter description> SP:<service pack>".
                // The SP part is empty when no service pack is installed.
                OS_servicePack = "GFX:" + getGraphicsCard() + " SP:" + Environment.OSVersion.ServicePack.ToString();
                RAM_installed = countPhysicalMemory();
                defaultBrowser = getDefaultBrowser();

                // only the CARE product needs these (fairly expensive) variables
                if (globalData.bCareProduct) 
                {
                    GetDiskData();
                    GetMemoryData();
                }                

            }
            catch (Exception e)
            {
                globalData.addmsg("Warning: Exception inside BasicSystemInfo(): ");
                globalData.addmsg("   " + e.ToString());
            }
        }

        public override string ToString()
        {
            StringBuilder strBld = new StringBuilder();
            strBld.Append("baseUTCOffset_sec=" + baseUTCOffset_sec.ToString() + "\n");
            strBld.Append("locale=" + locale + "\n");
            strBld.Append("OS_version=" + OS_version + "\n");
            strBld.Append("OS_servicePack=" + OS_servicePack + "\n");
            strBld.Append("RAM_installed=" + RAM_installed.ToString() + "\n");
            strBld.Append("default_browser=" + defaultBrowser.ToString() + "\n");
           
             // only the CARE product needs these (fairly expensive) variables
            if (globalData.bCareProduct) 
            {
                string FloatFormat = "F2";
                string FormatNoPoints = "F0";

                // F2 keeps two decimals and F0 keeps none, e.g. 1234.567 prints as "1234.57" and
                // "1235".
                strBld.Append("DiskSizeinMB=" + DiskSizeinMB.ToString(FloatFormat) + "\n");
                strBld.Append("FreeDiskSizeinMB=" + FreeDiskSizeinMB.ToString(FloatFormat) + "\n");
                strBld.Append("PercentDiskTime=" + PercentDiskTime.ToString(FloatFormat) + "\n");
                strBld.Append("PhysicalMemorySize=" + PhysicalMemorySize.ToString(FormatNoPoints) + "\n");
                strBld.Append("FreeMemorySize=" + FreeMemorySize.ToString(FormatNoPoints) + "\n");
                strBld.Append("MemoryPagesPerSec=" + MemoryPagesPerSec.ToString(FormatNoPoints) + "\n");
                strBld.Append("MemoryCacheByes=" + MemoryCacheByes.ToString(FormatNoPoints) + "\n");
                strBld.Append("MemoryCacheByesPeak=" + MemoryCacheByesPeak.ToString(FormatNoPoints) + "\n");
            }

            return strBld.ToString();
        }




        #region Private functions - OMM/WMI

        /// <summary>
        /// Get physical memory in bytes. uses WMI Win32_PhysicalMemory
        /// </summary>
        /// <returns>Returns 0 if it can not find the information</returns>   
        public static ulong countPhysicalMemory()
        {
            // Sums Capacity over every memory module, e.g. two 4 GB modules give 8589934592. No
            // rows gives 0. A row whose Capacity is null makes the unboxing cast throw, and the
            // constructor's catch absorbs that.
            ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMemory");
            ManagementObjectCollection moos = search.Get();
            ulong ret = 0;
            foreach (ManagementObject mo in moos)
            {
                // Assign to variable of desired type first, then implicitly convert that variable using an assignment operator
                ulong val = (ulong) mo["Capacity"];
                ret += val;
            }

            return ret;
        }

        private static string getGraphicsCard()
        {
            // With several display configurations the last Description read wins. The result is
            // empty when there are none.
            ManagementObjectSearcher search = new ManagementObjectSearcher("SELECT * FROM Win32_DisplayConfiguration");

            string result = string.Empty;

            foreach (ManagementObject mo in search.Get())
            {
                foreach (PropertyData pd in mo.Properties)
                {
                    if (pd.Name == "Description")
                    {
                        result = pd.Value.ToString();
                    }
                }
            }

            return result;
        }
        #endregion

        #region get Windows Default Browser
        /// <summary>
        /// Prefers the per-user UserChoice ProgId, and otherwise falls back to the command line
        /// registered for http. Quotes are stripped from either value before it goes into the
        /// header. Any exception leaves "n/a".
        /// </summary>
        private static string getDefaultBrowser()
        {
            string browser = "n/a";
            RegistryKey regKey = null;

            try
            {
                //Looking in this key should account for a browser set as default by the user
                regKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice", false);

                //Not seen in Windows 7+
                if (regKey == null)
                {
                    // If this key is missing too, GetValue on null throws, and the catch keeps
                    // "n/a".
                    regKey = Registry.ClassesRoot.OpenSubKey("http\\shell\\open\\command");
                    browser = regKey.GetValue(null, null).ToString();
                }
                else //Get the Prog Id
                {
                    browser = regKey.GetValue("Progid", null).ToString();
                }

            }
            catch (Exception ex)
            {
                globalData.addmsg("ERROR: An exception of type: " + ex.GetType().ToString() + " occurred in method: " + ex.TargetSite?.ToString());
            }
            finally
            {
                if (regKey != null)
                    regKey.Close();
            }
            //remove quote
            return browser.Replace("\"", "");
        }
        #endregion

        #region WMI - Memory Utilization
        public static void GetMemoryData()
        {
            MemoryPagesPerSec = 0;
            FreeMemorySize = 0;
            MemoryCacheByes = 0;
            MemoryCacheByesPeak = 0;
            PhysicalMemorySize = 0;

            // One searcher is reused for both queries and disposed by the using block. The values
            // are summed over all returned rows.
            using (ManagementObjectSearcher objRAM = new ManagementObjectSearcher())
            {

                // These come from the raw performance class, so they are raw counter values, not
                // formatted rates.
                objRAM.Query.QueryString = "select * from Win32_PerfRawData_PerfOS_Memory";
                foreach (ManagementObject objQueryObj in objRAM.Get())
                {
                    MemoryPagesPerSec += (uint)objQueryObj["PagesPersec"];
                    FreeMemorySize += (ulong)objQueryObj["AvailableBytes"];
                    MemoryCacheByes += (ulong)objQueryObj["CacheBytes"];
                    MemoryCacheByesPeak += (ulong)objQueryObj["CacheBytesPeak"];
                }

                objRAM.Query.QueryString = "select * from Win32_PhysicalMemory";
                foreach (ManagementObject objQueryObj in objRAM.Get())
                {
                    PhysicalMemorySize += (ulong)objQueryObj["Capacity"];
                }

                if (PhysicalMemorySize < 0) PhysicalMemorySize = 0;
            }
        }

        #endregion

        #region WMI - Disk ultilization

        /// <summary>
        /// Only DriveType 3, local fixed disks, count towards the totals. Removable, network and
        /// optical drives are skipped.
        /// </summary>
        public static void GetDiskData()
        {
            DiskSizeinMB = 0;
            FreeDiskSizeinMB = 0;
            PercentDiskTime = 0;

            using (ManagementObjectSearcher objDisk = new ManagementObjectSearcher())
            {
                // sum up every local fixed disk
                objDisk.Query.QueryString = "select * from Win32_LogicalDisk";
                foreach (ManagementObject objQueryObj in objDisk.Get())
                {
                    UInt32 drvtype = 0;
                    drvtype = (UInt32)objQueryObj["DriveType"];
                    if (drvtype == 3)
                    {
                        FreeDiskSizeinMB += ((ulong)objQueryObj["FreeSpace"] / MegaByte);
                        DiskSizeinMB += ((ulong)objQueryObj["Size"] / MegaByte);
                    }
                }
                if (FreeDiskSizeinMB < 0) FreeDiskSizeinMB = 0;
                if (DiskSizeinMB < 0) DiskSizeinMB = 0;

                // The formatted class reports the percentage directly. Only the _Total instance is
                // read, and the value stays 0 if that row is absent.
                objDisk.Query.QueryString = "select * from Win32_PerfFormattedData_PerfDisk_LogicalDisk";
                // we use the percent disk busy as reported for _Total
                foreach (ManagementObject objQueryObj in objDisk.Get())
                {
                    string diskname = string.Empty;
                    diskname = (string)objQueryObj["Name"];
                    if (diskname == "_Total")
                    {
                        PercentDiskTime = (ulong)objQueryObj["PercentDiskTime"];
                        break;
                    }
                }
            }
        }

        #endregion
    }
}
