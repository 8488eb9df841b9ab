using System;
using System.Data.Entity.Core.Metadata.Edm;
using Microsoft.Win32;
namespace Intel.SUR.DBAccessLayer
{
    /// <summary>
    /// Defines what kind of a data did we receive for the metric
    /// DO NOT change values as they are stored in the DB.
    /// Obsolete can be renamed.
    /// </summary>
    public enum ILDataTypes : int
    {
        /// <summary>
        /// default 
        /// </summary>
        Unknown = 0, 
        /// <summary>
        /// UnsignedLong data
        /// </summary>
        UnsignedLong = 1,
        /// <summary>
        /// long
        /// </summary>
        Long         = 2,
        /// <summary>
        /// double (REALs)
        /// </summary>
        Double       = 3,
        /// <summary>
        /// Double as String, and odd confusion.
        /// </summary>
        String       = 4, 
        /// <summary>
        /// This is used to encode SystemGUID, but it could be used to encode generic blobs.
        /// </summary>
        Blob         = 5,
        /// <summary>
        /// Stored in the DB as 6 like the other members, so this number must not change either.
        /// </summary>
        UUID         = 6,
        /// <summary>
        /// Reserved, not we should not use this
        /// </summary>
        Undefined    = 7
    }

    /// <summary>
    /// Generic interface to be able to determine which data type did the metric collect.
    /// </summary>
    public interface ICOUNTERS_TIME_DATA<T>
    {
        DateTime    MEASUREMENT_TIME {get;set;}
        int         ID_INPUT         {get;set;}
        /// <summary>
        /// T is the value type held by the matching COUNTERS_*_TIME_DATA table, e.g. double for
        /// COUNTERS_DOUBLE_TIME_DATA.
        /// </summary>
        T           VALUE            {get;set;}
        string      PRIVATE_DATA     {get;set;}     
        long        SESSION_ID       {get;set;}
    }
}
