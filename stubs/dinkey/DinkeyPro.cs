// Stand-in for the Dinkey Pro SDK's C# binding (DRIS and DDProtCheck). Not the vendor's code:
// no dongle or licence server can be had here, so every check fails.
using System;
using System.Runtime.InteropServices;

namespace ArenaCommon.license
{
    /// <summary>
    /// The parameter block of a protection check. It is a class, so the results come back in the
    /// object the caller passed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public class DRIS
    {
        public int size;
        public int function;
        public int flags;
        public uint dongle_number;
        public int features;
        public int exp_day;
        public int exp_month;
        public int exp_year;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string alt_licence_name;
    }

    public class DinkeyPro
    {
        /// <summary>
        /// The error a check gives when no dongle is found.
        /// </summary>
        public const int NO_DONGLE_FOUND = 401;

        /// <summary>
        /// No dongle is ever found: every check answers an error and fills in no result.
        /// </summary>
        public static int DDProtCheck(DRIS dris, byte[] data)
        {
            return NO_DONGLE_FOUND;
        }
    }
}
