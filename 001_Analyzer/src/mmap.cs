/*
 * Maps a named shared-memory section read-only and copies its header structure into managed
 * memory. The constructor opens the mapping and view once per process, since both handles are
 * static, and getipchdr reads a fresh snapshot of ipchdr from that view on each call. Lasterr
 * exposes the Win32 error from a failed open or map.
 */
using System;
using System.Runtime.InteropServices;



namespace Analyzer
{
    /// <summary>
    /// helper functions to read the shared memory. 
    /// </summary>

    public class mmap
    {
        #region Variables

        internal const Int32 maxwindows = 256;
        internal const Int32 maxsessions = 10;
        
        /// <summary>
        /// Static, so the first successful mapping is reused by every later instance for the life
        /// of the process.
        /// </summary>
        static IntPtr pmem = IntPtr.Zero;
        static IntPtr hfile = IntPtr.Zero;
       
        Int32 lasterr;
        #endregion

        #region Structs

        /// <summary>
        /// Sequential layout must match the shared memory field for field; dirname occupies 1024
        /// inline characters and sessions holds maxsessions entries, each with maxwindows pids.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct ipchdr 
        {
            internal Int32 sample;
            internal double timestamp;
            internal Int32 starttimelo, starttimehi;
            internal Int32 seqno;
            internal Int32 proc_interval, mod_interval, sample_interval, sample_bufsize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
            internal String dirname;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = maxsessions)]
            internal session[] sessions;

            internal struct session
            {
                internal Int32 listener;
                internal Int32 number;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = maxwindows)]
                internal Int32[] pids;
            }
        }

        #endregion

        #region P/Invokes
        [DllImport("Kernel32.dll", SetLastError = true, EntryPoint = "OpenFileMapping", CharSet = CharSet.Auto)]
        public static extern IntPtr OpenFileMapping(Int32 DesiredAccess, bool InheritHandle, String Name);
        [DllImport("Kernel32.dll", SetLastError = true, EntryPoint = "MapViewOfFile", CharSet = CharSet.Auto)]
        public static extern IntPtr MapViewOfFile(IntPtr FileMappingObject, Int32 DesiredAccess, Int32 FileOffsetHigh, Int32 FileOffsetLow, Int32 NumberOfBytesToMap);
        #endregion

        #region properties

        internal Int32 Lasterr
        {
            get { return lasterr; }
        }

        #endregion

        #region constructors

        internal mmap()
        {
            lasterr = 0;
            // Later instances skip this once hfile is set; while the open keeps failing, each new
            // instance retries it.
            if (hfile.Equals(IntPtr.Zero))
            {
                // Access 0x4 is FILE_MAP_READ, so the view is read-only.
                hfile = OpenFileMapping(0x4, false, "Global\\IntelSampleCollectorMem");
                if (hfile.Equals(IntPtr.Zero))
                {
                    lasterr = Marshal.GetLastWin32Error();
                }
                else
                {
                    // Maps exactly Marshal.SizeOf(ipchdr) bytes from offset 0, enough for one
                    // header.
                    pmem = MapViewOfFile(hfile, 0x4, 0, 0, Marshal.SizeOf(typeof(ipchdr)));
                    if (pmem.Equals(IntPtr.Zero))
                    {
                        lasterr = Marshal.GetLastWin32Error();
                    }
                }
            }
        }

        #endregion

        #region public functions

        /// <summary>
        /// Each call copies the current shared bytes into a new struct; when nothing is mapped it
        /// returns a default ipchdr whose string and arrays are null.
        /// </summary>
        internal ipchdr getipchdr()
        {
            if (!pmem.Equals(IntPtr.Zero)) 
                   return (ipchdr)Marshal.PtrToStructure(pmem, typeof(ipchdr));
            else
             return new ipchdr(); // hm, we could cause a null reference exception here
        }

        #endregion
    }


}
