/*
 * Answers whether paths exist, are links or reparse points, and can be read or written. On
 * Windows, reparse tags come from FindFirstFileW's find data and link counts from
 * GetFileInformationByHandle. Other platforms use libc: a successful readlink marks a symbolic
 * link, and stat supplies the link count. Access checks try the real operation and turn any
 * exception into false plus its message in the out parameter. Public link checks test existence
 * first, because the private helpers call APIs that throw or fail on a missing path.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32.SafeHandles;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// File system queries on this computer: Windows reparse points and links through the Win32 API,
    /// symbolic and hard links elsewhere through the C library.
    /// </summary>
    public class FileSystemController : IFileSystem
    {
        /// <summary>
        /// Compared with the tag GetReparseTag returns; a path that is not a reparse point yields
        /// 0, matching neither.
        /// </summary>
        private const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
        private const uint IO_REPARSE_TAG_SYMLINK = 0xA000000C;

        /// <summary>
        /// Any platform other than Win32NT takes the libc branches below.
        /// </summary>
        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public bool JunctionPointExists(string path)
        {
            // Off Windows this is always false, and the directory must exist before GetReparseTag,
            // since File.GetAttributes throws on a missing path.
            return IsWindows && Directory.Exists(path) && GetReparseTag(path) == IO_REPARSE_TAG_MOUNT_POINT;
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool FileIsSymbolicLink(string path)
        {
            return File.Exists(path) && IsSymbolicLink(path);
        }

        /// <summary>
        /// True for any reparse point (junction, symbolic link or another tag), so it is broader
        /// than FileIsSymbolicLink.
        /// </summary>
        public bool FileHasReparsePoint(string path)
        {
            return File.Exists(path) && new FileInfo(path).Attributes.HasFlag(FileAttributes.ReparsePoint);
        }

        public bool FileHasHardLinks(string path)
        {
            // GetLinkCount returns 1 when it cannot read the count, so a failed query counts as no
            // hard links.
            return File.Exists(path) && GetLinkCount(path) > 1;
        }

        public bool DirectoryIsSymbolicLink(string path)
        {
            return Directory.Exists(path) && IsSymbolicLink(path);
        }

        public bool DirectoryHasReparsePoint(string path)
        {
            return Directory.Exists(path) && new DirectoryInfo(path).Attributes.HasFlag(FileAttributes.ReparsePoint);
        }

        public bool DirectoryIsAbsolutePath(string path)
        {
            // "C:dir" and "\dir" are rooted on Windows but relative to a current drive or directory
            return !string.IsNullOrWhiteSpace(path) && Path.IsPathRooted(path) &&
                   (!IsWindows || Path.GetPathRoot(path).Length > 2);
        }

        /// <summary>
        /// For example, "\\server\share\dir" is true, but "//server/share" is false because only
        /// the backslash form is checked.
        /// </summary>
        public bool DirectoryIsUnc(string path)
        {
            return !string.IsNullOrEmpty(path) && path.StartsWith(@"\\");
        }

        public bool DirectoryHasValidHandle(string path)
        {
            try
            {
                // Starting the enumeration and reading one entry makes the directory actually
                // open; an empty directory still returns true because MoveNext simply returns
                // false.
                using (var entries = new DirectoryInfo(path).EnumerateFileSystemInfos().GetEnumerator())
                {
                    entries.MoveNext();
                }
                return true;
            }
            catch
            {
                // Any failure counts as no valid handle, including a missing path or denied
                // access.
                return false;
            }
        }

        public bool NetworkShareHasWriteAccess(string path, out string error)
        {
            return HasWriteAccess(path, out error);
        }

        public bool HasWriteAccess(string path, out string error)
        {
            error = null;
            // A random name keeps the probe from colliding, and CreateNew throws rather than
            // overwrite an existing file; DeleteOnClose removes the probe when the stream is
            // disposed, so nothing stays behind.
            var probe = Path.Combine(path, Path.GetRandomFileName());
            try
            {
                using (new FileStream(probe, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1, FileOptions.DeleteOnClose))
                {
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        public bool HasReadAccess(string path, out string error)
        {
            error = null;
            try
            {
                // FirstOrDefault forces the enumeration to start so that denied access or a
                // missing directory throws here; an empty readable directory returns true.
                Directory.EnumerateFileSystemEntries(path).FirstOrDefault();
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        private static bool IsSymbolicLink(string path)
        {
            if (IsWindows)
            {
                return GetReparseTag(path) == IO_REPARSE_TAG_SYMLINK;
            }

            // readlink succeeds only on a symbolic link, so a one-byte buffer is enough since only
            // success matters; the trailing '/' is trimmed so the call names the link and not what
            // it points to.
            return readlink(path.TrimEnd('/'), new byte[1], 1) >= 0;
        }

        private static uint GetReparseTag(string path)
        {
            if (!File.GetAttributes(path).HasFlag(FileAttributes.ReparsePoint))
            {
                return 0;
            }

            // The trailing backslash is trimmed so the search names the entry itself; -1 is the
            // invalid handle value, on which the tag is reported as 0.
            var handle = FindFirstFileW(path.TrimEnd('\\'), out WIN32_FIND_DATAW data);
            if (handle == new IntPtr(-1))
            {
                return 0;
            }

            // The find data is already filled in, so the search handle is closed at once and only
            // the tag is kept.
            FindClose(handle);
            return data.dwReserved0;
        }

        private static ulong GetLinkCount(string path)
        {
            if (IsWindows)
            {
                // Access 0 opens the file for its metadata only, and the share flags let it open
                // while other handles hold it for reading, writing or deletion.
                using (var handle = CreateFileW(path, 0, FileShare.ReadWrite | FileShare.Delete, IntPtr.Zero, FileMode.Open, 0, IntPtr.Zero))
                {
                    var information = new byte[52];
                    // The 52 bytes hold the file information record, whose link count is the
                    // 32-bit value at offset 40; an invalid handle or a failed call gives 1.
                    return !handle.IsInvalid && GetFileInformationByHandle(handle, information) ? BitConverter.ToUInt32(information, 40) : 1;
                }
            }

            // struct stat: st_nlink is a 64-bit field at byte 16 on x86-64, a 32-bit field at byte 20 on Arm64
            var status = new byte[256];
            // The 256-byte buffer is larger than the stat record; any nonzero return gives a count
            // of 1.
            if (stat(path, status) != 0)
            {
                return 1;
            }

            // Every architecture other than Arm64 is read with the x86-64 layout.
            return RuntimeInformation.OSArchitecture == Architecture.Arm64 ? BitConverter.ToUInt32(status, 20) : BitConverter.ToUInt64(status, 16);
        }

        /// <summary>
        /// Sequential Unicode layout matching the Win32 find data record, so the fixed-size name
        /// fields marshal as UTF-16 of 260 and 14 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WIN32_FIND_DATAW
        {
            public uint dwFileAttributes;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftCreationTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastAccessTime;
            public System.Runtime.InteropServices.ComTypes.FILETIME ftLastWriteTime;
            public uint nFileSizeHigh;
            public uint nFileSizeLow;
            /// <summary>
            /// Holds the reparse tag when the entry's attributes include ReparsePoint, which is the
            /// only field GetReparseTag reads.
            /// </summary>
            public uint dwReserved0;
            public uint dwReserved1;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string cFileName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
            public string cAlternateFileName;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindFirstFileW(string fileName, out WIN32_FIND_DATAW findData);

        [DllImport("kernel32.dll")]
        private static extern bool FindClose(IntPtr findFile);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern SafeFileHandle CreateFileW(string fileName, uint desiredAccess, FileShare shareMode, IntPtr securityAttributes,
            FileMode creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

        [DllImport("kernel32.dll")]
        private static extern bool GetFileInformationByHandle(SafeFileHandle file, byte[] fileInformation);

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        [DllImport("libc", SetLastError = true)]
        private static extern int stat(string path, byte[] status);
    }
}
