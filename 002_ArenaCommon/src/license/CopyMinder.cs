/*
 * Declares the P/Invoke bindings for the native licensing library rl64.dll, the flag constants
 * passed into them, and a helper that turns status codes into readable messages. Every import
 * returns an int status; other results come back through ref ints, or through caller-supplied
 * StringBuilder buffers that are marshalled as writable ANSI buffers sized by their capacity, so
 * the caller sizes them before the call. The class keeps no state between calls, and ErrorText can
 * be given any status returned by the imports.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace ArenaCommon.license
{
    sealed class CopyMinder
    {
		/// <summary>
		/// A bare file name, so Windows finds the library through its normal DLL search order when
		/// any import is first called. If the file is absent, the failure is a DllNotFoundException
		/// at that first call, not when the class is loaded.
		/// </summary>
		private const string DLLName = "rl64.dll";

        /// <summary>
        /// The non-zero options are distinct powers of two, so they can be OR-ed together; for
        /// example NoExecCheck | NoExpiryCheck gives 6. They are declared short, but they widen to
        /// the int parameter without a cast.
        /// </summary>
        public class CheckProtectionOptions
        {
            public const short CopyMinderDefault= 0;
            public const short ForceWebAccess = 1;
            public const short NoExecCheck = 2; 
            public const short NoExpiryCheck = 4;
            public const short NoNewNetUser = 8;
        };

		/// <summary>
		/// Goes in the flags argument of CM_SDA_Read or CM_SDA_Write.
		/// </summary>
		public class SDAReadFlags
        {
            public const int GetSDASize = 1;
        }

        // Function imports

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_CheckProtection(int options);

        /// <summary>
        /// The array is marshalled as a bare pointer, so NumAlgVars is the only count the native
        /// side receives. It should not exceed algVars.Length.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_CheckProtectionWithAlgorithm(int options, int NumAlgVars, int[] algVars, ref int algResult);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_GetDid(StringBuilder did);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_GetExpiryDate(ref int expiryDate);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_GetExtendedError(StringBuilder extendedError);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_GetFeatures(ref int features);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_GetLastSuccess(ref int lastSuccess);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_GetLocalExecsLeft(ref int localExecsLeft);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_GetMaxNetUsers(ref int maxNetUsers);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_GetNextWebAccess(ref int nextWebAccess);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_GetProductCode(StringBuilder prodcode);

        /// <summary>
        /// ExactSpelling = true stops the runtime from probing for A/W-suffixed names, which is why
        /// the trailing A is written out in this import's name.
        /// </summary>
        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_GetProductKeyA(StringBuilder prodkey);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_GetWebExecsLeft(ref int webExecsLeft);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_IsItTrial(ref int isTrial);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_EndNetworkUser();

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_GetNetworkUserID(ref int netUserID);

        [DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        public static extern int CM_EndNetworkUserID(int netUserID);

		/// <summary>
		/// SetLastError = true on these imports means Marshal.GetLastWin32Error can be read right
		/// after a call. offset and numBytesToRead are passed separately from the buffer, so
		/// together they must fit inside buffer.Length. numBytesRead returns how many bytes were
		/// actually read.
		/// </summary>
		[DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		public static extern int CM_SDA_Read([MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int offset, int numBytesToRead, ref int numBytesRead, int flags);

		[DllImport(DLLName, CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
		public static extern int CM_SDA_Write([MarshalAs(UnmanagedType.LPArray)] byte[] buffer, int offset, int numBytesToWrite, ref int numBytesWritten, int flags);

        // Simple example function, it accepts a return code as input
        // returns the corresponding text description

        public static string ErrorText(int ret_code)
        {
            // Only 81, 88 and 546 get specific text; every other value gets the generic message.
            // That includes 0, so this method cannot tell success from failure.
            string message; 
            switch(ret_code)
            {
            case 81: // E_MISSING_NETDA = 81
                message = "The file rl64.dll.cm is not present"; 
                break;
            case 88: // E_NOT_PROTECTED = 88
                message = "This program has not been protected by CopyMinder.";
                break;
            case 546: // E_SENTINEL_CANCEL = 546
                message = "You pressed \"Cancel\" when asked for Product Key.";
                break;
            default:
                message = "CopyMinder Protection Error";
                break;

            }
            return message;
        }
    }
}
