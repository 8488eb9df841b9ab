/*
 * Holds two custom HTTP header names as compile-time constants so every caller spells them
 * identically.
 */
using Intel.DSA.CrossCommonCore.Enums;
using Intel.DSA.CrossCommonCore.Rules.Enums;
using System;

namespace Intel.DSA.CrossCommonCore.Models
{
    public static class Constants
    {
        public const string DSA_HASH_HEADER = "X-DSA-Hash";
        public const string DSA_VERSION_HEADER = "X-DSA-Version";
    }
}
