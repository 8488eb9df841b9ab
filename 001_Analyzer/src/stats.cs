using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Analyzer
{
	/// <summary>
	/// restore reads eleven Int32 fields and then an 8-byte file time, in declaration order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	internal struct VS_FIXEDFILEINFO
	{
		internal Int32 dwSignature;//#define VS_FFI_SIGNATURE    0xFEEF04BD
		internal Int32 dwStrucVersion;    // e.g. 0x00000042 = "0.42"
		internal Int32 dwFileVersionMS;   // e.g. 0x00030075 = "3.75"
		internal Int32 dwFileVersionLS;   // e.g. 0x00000031 = "0.31"
		internal Int32 dwProductVersionMS;// e.g. 0x00030010 = "3.10"
		internal Int32 dwProductVersionLS;// e.g. 0x00000031 = "0.31"
		internal Int32 dwFileFlagsMask;  // = 0x3F for version "0.42"
		internal Int32 dwFileFlags;      // e.g. VFF_DEBUG | VFF_PRERELEASE
		internal Int32 dwFileOS;         // e.g. VOS_DOS_WINDOWS16
		internal Int32 dwFileType;       // e.g. VFT_DRIVER
		internal Int32 dwFileSubtype;    // e.g. VFT2_DRV_KEYBOARD
		internal Int64 filetime;    // e.g. 0x00000000
		internal void restore(BinaryReader br)
		{
			this.dwSignature = br.ReadInt32();
			this.dwStrucVersion = br.ReadInt32();
			this.dwFileVersionMS = br.ReadInt32();
			this.dwFileVersionLS = br.ReadInt32();
			this.dwProductVersionMS = br.ReadInt32();
			this.dwProductVersionLS = br.ReadInt32();
			this.dwFileFlagsMask = br.ReadInt32();
			this.dwFileFlags = br.ReadInt32();
			this.dwFileOS = br.ReadInt32();
			this.dwFileType = br.ReadInt32();
			this.dwFileSubtype = br.ReadInt32();
			this.filetime = utils.cvtfiletime(br);

		}
	}

	/// <summary>
	/// A record is always 16 bytes: flags (2), type (2), index (4), then 8 bytes that are a double
	/// for counter samples and a UInt64 for every other type.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct sample_t
	{
		internal UInt16 flags;
		internal sampleTypes type; // counter or event
		internal UInt32 index; // index into the counter's string table
		internal UInt64 ival;     // value of the sample
		internal double dval; // value of the sample
		internal void restore(BinaryReader br)
		{
			this.flags = br.ReadUInt16();
			// The type is stored on disk as 16 bits, whatever the enum's own size.
			UInt16 type = br.ReadUInt16();
			this.type = (sampleTypes)type;

			this.index = br.ReadUInt32();
			switch (this.type)
			{
				case sampleTypes.sampleCtr:
					ival = 0;
					dval = br.ReadDouble();
					break;
				default:
					ival = br.ReadUInt64();
					dval = 0.0;
					break;
			}
		}
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct modinfo_t
	{
		internal string modname;
		internal string filename;
		internal VS_FIXEDFILEINFO version;
		internal Int64 filesize;
		internal Int64 filetime;
		// read only file info structure
		internal void restore(BinaryReader br)
		{
			// Read order: version block, file size, file time, then the module name and file name
			// as strings.
			version.restore(br);
			filesize = br.ReadInt64();
			filetime = utils.cvtfiletime(br);
			//read string pool indices as strings
			modname = smgr.strin(br);
			filename = smgr.strin(br);
		}

	}
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct pmodinfo_t
	{
		internal Int32 module; // m_modules index
		internal UInt64 timestamp;
		// read only version
		internal void restore(BinaryReader br)
		{
			this.module = br.ReadInt32();
			this.timestamp = br.ReadUInt64();

		}
	}
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct procinfo_t
	{
		// main module for process
		internal Int32 main_module;

		// start and end time for process
		internal Int64 starttime;
		internal Int64 endtime;

		// stats
		internal UInt64[] stats;  

		// process record flags
		internal procBits flags;

		//process id
		internal int pid;

		// the parent pid
		internal int parent;

		// sid
		internal string sid;

		// the module offsets
		// dictionary associating module indexes withe the module record for this process
		internal Dictionary<int, pmodinfo_t> modules;
		// the type assigned to this process
		internal processType type;
		//Gets or sets the algorithm used to find the type for this process
		internal processTypeAlgorithm alg;


		//Gets or sets whether or not aggregation for this process stats 
		//should be turned off.
		internal bool stop_aggregation;

		//Gets or sets the number of child processes.Used for kernel mode mostly.
		internal int nchildren;
		// flag indicating whether or not the process has been
		// processed for metrics, etc
		internal bool processed;
		// the earliest time stamp we have seen for this process while scanning
		// the event table. This is used to compare what we have seen for the
		// process with the other systems in the *.sur.cab file.
		internal UInt64 timeseen;

		// last write time found in the file
		internal UInt64 lasttime;		

		/// <summary>
		/// Layout with no version argument: no pid and six stats. timeseen and lasttime come from
		/// the main module's timestamp.
		/// </summary>
		internal void restore(BinaryReader br)
		{
			// File format for procinfo_t
			// 4bytes: index of main module 
			// 8bytes: start time
			// 8bytes: end time
			// 4bytes: process flags
			// 8bytes * 6: stats
			// 4bytes: parent pid
			// string: sid
			// 4bytes: number of mod count
			// pmodinfo_t structure * count

			this.main_module = br.ReadInt32();

			this.starttime = utils.cvtfiletime(br);
			
			this.endtime = utils.cvtfiletime(br);

			this.flags = (procBits)br.ReadInt32();
			// strip the signed bit
			this.flags &= (procBits)0x7FFFFFFF;

			this.stats = new UInt64[6];
			for (int i = 0; i < 6; i++)
				this.stats[i] = br.ReadUInt64();

			this.parent = br.ReadInt32();

			this.sid = smgr.strin(br);

			UInt32 count = br.ReadUInt32();
			this.modules = new Dictionary<Int32, pmodinfo_t>();
			for (UInt32 i = 0; i < count; i++) 
			{
				pmodinfo_t tmodinfo = new pmodinfo_t();
				tmodinfo.restore(br);
				// Keyed by module index; a later record with the same index replaces the earlier
				// one.
				this.modules[tmodinfo.module] = tmodinfo;
			}
			// A non-dummy process must list its main module, or the lookup throws
			// KeyNotFoundException.
			if ((this.flags & procBits.bitDummyProc) == 0) 
			{
				UInt64 ts = this.modules[this.main_module].timestamp;
				this.timeseen = ts;
				this.lasttime = ts;
			}
				
		}
		/// <summary>
		/// Layout by version: a pid field only from 6 on; stats count of 6 (up to 5), 13 (version
		/// 6) or 15 (7 and above).
		/// </summary>
		internal void restore(BinaryReader br, int version)
		{
			// File format for procinfo_t
			// 4bytes: index of main module 
			// 4bytes: pid (v6 and above)
			// 8bytes: start time
			// 8bytes: end time
			// 4bytes: process flags
			// 8bytes * n: stats (count depends on version)
			// 4bytes: parent pid
			// string: sid
			// 4bytes: number of mod count
			// pmodinfo_t structure * count

			this.main_module = br.ReadInt32();
            //add in the pid field in v6
			if(version >= 6) 
			{
				this.pid = br.ReadInt32();
			}

            this.starttime = utils.cvtfiletime(br);
			this.endtime = utils.cvtfiletime(br);
			this.flags = (procBits)br.ReadInt32();
			// strip the signed bit
			this.flags &= (procBits)0x7FFFFFFF;


			//different process stats depends on version
			if(version >= 6 && version < 7) //6
			{
				this.stats = new UInt64[13];
				for (int i = 0; i < 13; i++)
					this.stats[i] = br.ReadUInt64();
			//7 and 8
			}
			else if(version >= 7) 
			{
				this.stats = new UInt64[15];
				for (int i = 0; i < 15; i++)
					this.stats[i] = br.ReadUInt64();
			}
			//if v5 and below
			else 
			{
				this.stats = new UInt64[6];
				for (int i = 0; i < 6; i++)
					this.stats[i] = br.ReadUInt64();
			}
			//1st field is parent, in v6, if parent is -1 --> 0
			this.parent = br.ReadInt32();
			// From version 6 on, a parent of -1 is stored as 0.
			if(version >= 6) 
			{
				if(this.parent == -1)
					this.parent = 0;
			}

			this.sid = smgr.strin(br);

			UInt32 count = br.ReadUInt32();
			this.modules = new Dictionary<Int32, pmodinfo_t>();
			for (int i = 0; i < count; i++) 
			{
				pmodinfo_t tmodinfo = new pmodinfo_t();
				tmodinfo.restore(br);
				this.modules[tmodinfo.module] = tmodinfo;
			}
			//the time_stamp in v6 is the process start time
			if(version >= 6) 
			{
				if ((this.flags & procBits.bitDummyProc) == 0) 
				{
					UInt64 ts = (UInt64)this.starttime;
					this.timeseen = ts;
					this.lasttime = ts;
				}
			}
			else 
			{
				if ((this.flags & procBits.bitDummyProc) == 0) 
				{
					UInt64 ts = this.modules[this.main_module].timestamp;
					this.timeseen = ts;
					this.lasttime = ts;
				}
			}
		}
		
	}

	/// <summary>
	/// The header length depends on the version: 52 bytes of fixed fields, 56 with cores (above 2),
	/// 60 with strings (5 and up), and 64 with the ETW flag (6 and up).
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal struct filehdr_t
	{                
		// updated file version
		internal Int32 version;
		internal UInt32 size; // sizeof hdr;
		internal UInt32 nmodules;
		internal UInt32 nprocs;
		internal UInt32 ncounters;
		internal UInt32 nsamples;
		internal UInt32 ntotsamples;
		internal Int64 starttime;   //aka first sample time
		internal Int64 endtime;     //aka last sample time
		internal UInt64 pcFrequency;
		internal Int32 ncores;		// number of platform cores
		internal Int32 nstrings;
		internal UInt32 flagETW;
		
		internal void restore(BinaryReader br) 
		{
			//File format
			//4bytes: version int32
			//4bytes: filehdr size
			//4bytes: number of modules
			//4bytes: number of processes
			//4bytes: number of counters
			//4bytes: number of samples
			//4bytes: number of total samples
			//8bytes: start time
			//8bytes: end time
			//8bytes: pc frequency
			//4bytes: number of cores (version > 2)
			//4bytes: number of strings (version >= 5)
			//4bytes: ETW flag (version >= 6)

			this.version = br.ReadInt32();
			this.size = br.ReadUInt32();
			this.nmodules = br.ReadUInt32();
			this.nprocs = br.ReadUInt32();
			this.ncounters = br.ReadUInt32();
			this.nsamples = br.ReadUInt32();
			this.ntotsamples = br.ReadUInt32();
            this.starttime = utils.cvtfiletime(br);
            this.endtime = utils.cvtfiletime(br);
			this.pcFrequency = br.ReadUInt64();
			if (this.version > 2)
				this.ncores = br.ReadInt32(); else ncores = 0;
			if (this.version >= 5)
				this.nstrings = br.ReadInt32(); else nstrings = 0;
			if (this.version >= 6)
				this.flagETW = br.ReadUInt32(); else this.flagETW = 0;
		}
	}

	class utils{
        internal static string cvtversion(int ms, int ls) 
        {
			int first = (ms >> 16) & 0xffff;
			int second = (ms >> 0) & 0xffff;
			int third = (ls >> 16) & 0xffff;
			int fourth = (ls >> 0) & 0xffff;
			return first.ToString() + "." + second.ToString() + "." + third.ToString() + "." + fourth;
		}

        /// <summary>
        /// The two 32-bit halves are read low first. Because low is unsigned, the OR cannot set the
        /// high bits: high 1 and low 2 give 4294967298.
        /// </summary>
        internal static Int64 cvtfiletime(BinaryReader br) 
        {
			UInt32 low = br.ReadUInt32();
			UInt32 high = br.ReadUInt32();
			Int64 ret = ((Int64)high << 32) | low;
			return ret;
		}
	
		/// <summary>
		/// Zero is rendered as an empty string. Other values are converted to local time and
		/// formatted with the current culture.
		/// </summary>
		internal static string cvtdate(Int64 time) 
        {
			if (time == 0)
				return "";
            return (DateTime.FromFileTime(time)).ToString();
		}
	}
}
