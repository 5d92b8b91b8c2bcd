/*
 * Exposes a native dongle-management library that ships as two builds, DinkeyChange.dll for 32-bit
 * processes and DinkeyChange64.dll for 64-bit ones, and declares bit masks and value codes for
 * dongle types and models. Each import is wrapped in a pair of nested classes, one per DLL. The
 * public DCGetInfo picks the pair member that matches the process bitness, so only the matching
 * library is ever loaded. The other nested pairs are private and are not called from this class.
 */
using System; 
using System.Runtime.InteropServices; 

namespace ArenaCommon.license
{ 
	public class DinkeyChange
	{
		public const int MAX_USB_DEVICES	= 128;
		public const int MAX_PRODCODE_LEN	= 9;

		/// <summary>
		/// These are masks for filtering. TYPE_MASK_ALL is 1 | 2 = 3.
		/// </summary>
		public const int TYPE_MASK_PRO		= 1;
		public const int TYPE_MASK_FD		= 2;
		public const int TYPE_MASK_ALL		= TYPE_MASK_PRO | TYPE_MASK_FD;

		/// <summary>
		/// MODEL_MASK_ALL is 1 | 2 | 4 = 7. MODEL_MASK_DEFAULT is 2 | 4 = 6, which leaves out LITE.
		/// </summary>
		public const int MODEL_MASK_LITE    = 1;
		public const int MODEL_MASK_PLUS    = 2;
		public const int MODEL_MASK_NET	    = 4;
		public const int MODEL_MASK_ALL	    = MODEL_MASK_LITE | MODEL_MASK_PLUS | MODEL_MASK_NET;
		public const int MODEL_MASK_DEFAULT	= MODEL_MASK_PLUS | MODEL_MASK_NET;

		/// <summary>
		/// These are reported values, not masks. MODEL_NETU is 7, the same number as
		/// MODEL_MASK_ALL, so compare a returned model with ==. A bit test would misread it: 7
		/// &amp; MODEL_MASK_LITE is non-zero.
		/// </summary>
		public const int TYPE_PRO			= 1;
		public const int TYPE_FD			= 2;
		
		public const int MODEL_LITE			= 1;
		public const int MODEL_PLUS			= 2;
		public const int MODEL_NET5			= 4;
		public const int MODEL_NETU			= 7;

		/// <summary>
		/// IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one. Loading the wrong-bitness
		/// DLL would throw BadImageFormatException, and each DllImport is bound to one library
		/// name, which is why the choice is made here. The arrays go to native code as pointers
		/// without lengths, so array_length is the only bound it gets, and every array must hold at
		/// least that many entries.
		/// </summary>
		public static int DCGetInfo(int type_mask, int model_mask, string prodcode_mask, int array_length, out int num_found, int[] type, int[] model, byte[] prodcode, uint[] dongle_number, int[] update_number)
		{
			if( IntPtr.Size == 4 )
				return DCGetInfo32.DCGetInfo(type_mask, model_mask, prodcode_mask, array_length, out num_found, type, model, prodcode, dongle_number, update_number);			
			else
				return DCGetInfo64.DCGetInfo(type_mask, model_mask, prodcode_mask, array_length, out num_found, type, model, prodcode, dongle_number, update_number);
		}
		
		public string g_szAppName = "ChangeTest";

		#region DLL Imports
		// Function imports 

		class DCGetInfo32
		{
			/// <summary>
			/// No CharSet is given, so C# marshals prodcode_mask as an ANSI string.
			/// </summary>
			[DllImport("DinkeyChange.dll")]
			public static extern int DCGetInfo(int type_mask, int model_mask, string prodcode_mask, int array_length, out int num_found, int[] type, int[] model, byte[] prodcode, uint[] dongle_number, int[] update_number);
		}

		class DCGetInfo64
		{
			[DllImport("DinkeyChange64.dll")]
			public static extern int DCGetInfo(int type_mask, int model_mask, string prodcode_mask, int array_length, out int num_found, int[] type, int[] model, byte[] prodcode, uint[] dongle_number, int[] update_number);
		}
        
		/// <summary>
		/// This pair and each pair below follow the same 32/64 split. Calling the member that does
		/// not match IntPtr.Size fails on the first call.
		/// </summary>
		class DCGetDiagnosticInfo32
        {
            [DllImport("DinkeyChange.dll")]
            public static extern int DCGetDiagnosticInfo(string filename); 
		}

		class DCGetDiagnosticInfo64
        {
            [DllImport("DinkeyChange64.dll")]
            public static extern int DCGetDiagnosticInfo(string filename); 
		}
        
		class DCDoUpdateCodeString32
        {
            [DllImport("DinkeyChange.dll")]
            public static extern int DCDoUpdateCodeString(string update_code_string, out int confirmation_code, out int extended_error); 
		}

		class DCDoUpdateCodeString64
        {
            [DllImport("DinkeyChange64.dll")]
            public static extern int DCDoUpdateCodeString(string update_code_string, out int confirmation_code, out int extended_error); 
		}
        
		class DCDoUpdateCodeFromFile32
        {
            [DllImport("DinkeyChange.dll")]
            public static extern int DCDoUpdateCodeFromFile(string update_code_file, out int confirmation_code, out int extended_error); 
		}

		class DCDoUpdateCodeFromFile64
        {
            [DllImport("DinkeyChange64.dll")]
            public static extern int DCDoUpdateCodeFromFile(string update_code_file, out int confirmation_code, out int extended_error); 
		}
        
		class DCRestoreDinkeyFDLite32
        {
            [DllImport("DinkeyChange.dll")]
            public static extern int DCRestoreDinkeyFDLite();
		}

		class DCRestoreDinkeyFDLite64
        {
            [DllImport("DinkeyChange64.dll")]
            public static extern int DCRestoreDinkeyFDLite();
		}
        
		/// <summary>
		/// machineID comes back as a uint, the same type that DCDownloadSoftwareKey takes.
		/// </summary>
		class DCGetMachineID32
        {
            [DllImport("DinkeyChange.dll")]
            public static extern int DCGetMachineID(out uint machineID, out int extended_error); 
		}

		class DCGetMachineID64
        {
            [DllImport("DinkeyChange64.dll")]
            public static extern int DCGetMachineID(out uint machineID, out int extended_error); 
		}
        
		class DCDownloadSoftwareKey32
        {
            [DllImport("DinkeyChange.dll")]
            public static extern int DCDownloadSoftwareKey(uint machineID, out int extended_error); 
		}

		class DCDownloadSoftwareKey64
        {
            [DllImport("DinkeyChange64.dll")]
            public static extern int DCDownloadSoftwareKey(uint machineID, out int extended_error); 
		}
        #endregion
    }
}
