using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace ArenaCommon.license {
    /// <summary>
    /// A class to verify the users license.
    /// </summary>
    public class LicenseChecker {
        /// <summary>
        /// On Unix and macOS the home folder comes from HOME; on every other platform it is built
        /// from HOMEDRIVE and HOMEPATH.
        /// </summary>
        private static readonly string HOME_PATH = (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
        ? Environment.GetEnvironmentVariable("HOME")
        : Environment.ExpandEnvironmentVariables("%HOMEDRIVE%%HOMEPATH%");

        private static bool debugMode = false;
        private static bool licenseFound = false;

        private const int MY_SDSN = 12574;
        private const string MY_PRODCODE = "ARENA4D";
        public const int PROTECTION_CHECK = 0x0001;
        public const int EXECUTE_ALGORITHM = 0x0002;
        public const int WRITE_DATA_AREA = 0x0003;
        public const int READ_DATA_AREA = 0x0004;
        public const int ENCRYPT_USER_DATA = 0x0005;
        public const int DECRYPT_USER_DATA = 0x0006;
        public const int FAST_PRESENCE_CHECK = 0x0007;

        // flags values  
        public const int DEC_ONE_EXEC = 0x0001;    // if protected data decrementing, decrement usage count for license once only 
        public const int DEC_MANY_EXECS = 0x0002;    // if protected data decrementing, decrement usage count for license every execution 
        public const int START_NET_USER = 0x0004;    // start a network user (start calling home) 
        public const int STOP_NET_USER = 0x0008;    // stop a network user (quit calling home) 
        public const int USE_FUNCTION_ARGUMENT = 0x0010;    // use value of "function_argument" member instead of function 
        public const int CHECK_LOCAL_FIRST = 0x0020;    // check local licenses first, rather than network licenses first 
        public const int CHECK_NETWORK_FIRST = 0x0040;    // check network licenses first, rather than local licenses first (default)
        public const int USE_ALT_LICENCE_NAME = 0x0080; // use the alt_licence_name rather that the sccom.ini file name 
        public const int DONT_SET_MAXDAYS_EXPIRY = 0x0100; // don't set expiry days to musaged - stops usage count decreasing 
        public const int MATCH_DONGLE_NUMBER = 0x0200; // will only run on dongle if dongle_number matches 

        public static bool isJapanese()
        {
            return japan;
        }

        //true if we have a license either locally or over network
        public static bool licenseState() {
            // True if debug mode is on, or if a Dinkey or CopyMinder licence was found by the last
            // check.
            return debugMode || licenseFound || copyMinderLicenseFound;
        }


        private static int CMresult = 0;
        private static int CMerror = 0;
        private static int CMfeatures = 0;
        private static int CMtrial = 0;

        private static bool copyMinderLicenseFound = false;
        /// <summary>
        /// Dongle numbers on this list are refused by isValid even when the dongle check itself
        /// succeeds.
        /// </summary>
        private static string[] invalidKeys = { "1325937239", "1325937220", "1336477824", "1327936087",
            "1328668083","1325609554","1874743960","1076828460","2812203662",
            "2401100166","2403262858","2535252357","1328700850", "1335953536",
            "1328930227", "2004909167","1469515947","1327968852", "1329443415",
            "1076828460", "1202194609", "1201670321", "1325740627", "1325970004", "1336477824","2008830622" };//these are invalid keys returned from MFG
        /// <summary>
        /// A match on this list, or any non-zero feature value from the dongle, sets the Japanese
        /// flag.
        /// </summary>
        private static string[] japaneseKeys = { "1325576787", "1325937220", "1328962996", "1325609554", "1325740627",
             "1328230996", "1325970004", "1326133842", "1328001606", "1329410645", "1202325688", "1470695571",
            "1329082967", "1202358458", "1201866935", "1202292923", "1201801400", "1202423995", "1336576128", 
            "1470793875", "1328930227", "1871762078", "1874350752", "1874678425", "1874743960", "2006536846", 
            "2402967945", "1328569779", "2811515531", "2811613833", "1201768635", "1201899707", "1329181271", 
            "1076140333", "1076304174", "1076369712", "1076402477", "1076435247", "1076566318", "1076631856",
            "1076664621", "1076762925", "1327903302", "1329476166", "1872056989", "1874678435", "2533699157", 
            "2677232313", "2679132854", "2679853748", "2812170895", "2814366347" };//now obsolte MFG keys
        private static bool warning = false;
        private static bool japan = false;

        //render cost 2 licenses therefore lecheck license is used before rendering begins (such as plugins)
        public static bool hasValidLicense(bool render)
        {
            if (debugMode)
            {
                return true;
            }

            // Locking on the constant string makes concurrent checks take turns, because they
            // share the static result fields.
            lock (MY_PRODCODE)
            {
                int num_licenses;
                int[] avail = new int[128];
                int[] errs = new int[128];
                byte[] produ = new byte[128 * 9];

                uint[] dongleids = new uint[128];
                int[] dongatype = new int[128];

                // Lists up to 128 dongles that hold this product code; num_licenses gives how many
                // of the arrays' slots are filled.
                DinkeyChange.DCGetInfo(
                    3,
                    7,
                    MY_PRODCODE,
                    10,
                    out num_licenses, avail, errs, produ,
                    dongleids, dongatype
                );

                licenseFound = false;

                int err;
                DRIS dris = new DRIS();
                // Each dongle is checked on its own by its number. A later successful dongle
                // overwrites the result of an earlier one.
                for (int x = 0; x < num_licenses; x++)
                {
                    dris = new DRIS();
                    dris.size = System.Runtime.InteropServices.Marshal.SizeOf(dris);
                    dris.function = PROTECTION_CHECK;
                    dris.alt_licence_name = "ArenaCAD";
                    if (render)
                    {
                        dris.alt_licence_name = "ArenaRhinoRender";
                    }
                    // MATCH_DONGLE_NUMBER ties this check to dongleids[x] only.
                    dris.flags = CHECK_LOCAL_FIRST | MATCH_DONGLE_NUMBER;
                    dris.dongle_number = dongleids[x];
                    if (render)
                    {
                        // The alternative licence name is only used when this flag is set, so both
                        // the name and the flag are needed for render.
                        dris.flags |= USE_ALT_LICENCE_NAME;
                    }
                    err = DinkeyPro.DDProtCheck(dris, null);
                    if (err == 0)
                    {
                        licenseFound = isValid("" + dris.dongle_number);
                        japan = japaneseKeys.Contains<string>("" + dris.dongle_number) || dris.features != 0;
                    }
                }

                if (!licenseFound)
                {
                    dris = new DRIS();
                    dris.size = System.Runtime.InteropServices.Marshal.SizeOf(dris);
                    dris.function = PROTECTION_CHECK;
                    dris.alt_licence_name = "ArenaCAD";
                    if (render)
                    {
                        dris.alt_licence_name = "ArenaRhinoRender";
                    }
                    // With no dongle number set, this call starts a network user. That user is
                    // released later by returnNetworkLicenses with STOP_NET_USER.
                    dris.flags = START_NET_USER | CHECK_LOCAL_FIRST;
                    if (render)
                    {
                        dris.flags |= USE_ALT_LICENCE_NAME;
                    }
                    err = DinkeyPro.DDProtCheck(dris, null);
                    // Error 447 is also accepted here, along with 0.
                    if (err == 0 || err == 447)
                    {
                        licenseFound = isValid("" + dris.dongle_number);
                        japan = japaneseKeys.Contains<string>("" + dris.dongle_number) || dris.features != 0;
                    }
                }
            
                // Expiry is only checked for a Dinkey licence. CopyMinder is tried only when no
                // Dinkey licence was found.
                if(licenseFound)
                    checkDate(dris);
                else //last resport is coipMinder for old Rhino licenses
                    copyMinderLicenseFound = copyMinderCheck(render);               
                return copyMinderLicenseFound || licenseFound;
            } //end of synchonized
        }

        /// <summary>
        /// Works out how many days remain until the license expires and warns when fewer than 31 are left.
        /// </summary>
        private static void checkDate(DRIS dris)
        {
            int day = dris.exp_day;
            int month = dris.exp_month;
            int year = dris.exp_year;
            // Out-of-range or zero fields mean there is no usable date, so no warning is shown.
            // The upper limits also keep the DateTime constructor away from most invalid values.
            if(day > 0 && month > 0 && year > 0 && day < 32 && month < 13 && year < 4000){
                DateTime expiryDate = new DateTime(year, month, day);
                // The +1 counts today as a remaining day. For example, an expiry of tomorrow at
                // 00:00 checked at 10:00 gives 0 whole days, plus 1, so "1" is shown.
                int timeUntilExpire = expiryDate.Subtract(DateTime.Now).Days + 1;

                if (timeUntilExpire < 31)
                {
                    // A TopMost owner form keeps the warning in front of the viewer window.
                    Form topMostForm = new Form() { TopMost = true };
                    MessageBox.Show(topMostForm, "Only " + timeUntilExpire + " license day(s) remaining." , "Arena4D License Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }


        //verify the user license
        private static bool isValid(string serial) {
            return !invalidKeys.Contains<string>(serial);
        }

        //called when app is meant to be closed, as dinkily wants to be return local memory back to the dynamite licensing server
        public static void returnNetworkLicenses()
        {
            // Only one of the two licence kinds is released, depending on which one was found.
            if (copyMinderLicenseFound)
            {
                CopyMinder.CM_EndNetworkUser();
                copyMinderLicenseFound = false;
            }
            else
            {
                DRIS param = new DRIS();
                param.size = System.Runtime.InteropServices.Marshal.SizeOf(param);
                param.function = PROTECTION_CHECK;
                param.alt_licence_name = "ArenaCAD";
                param.flags = STOP_NET_USER;
                DinkeyPro.DDProtCheck(param, null);
                licenseFound = false;
            }
        }

        /*
         * Old licensing solution dating back into Rhino version 4 which uses USB commicroly "CopyMinder"
         */
        private static bool copyMinderCheck(bool render)
        {
            if (!render && !warning)
            {
                MessageBoxEx.Show("Performing License Check..", "Arena4D Licensing", MessageBoxButtons.OK, 3000);
                warning = true;
            }
            if (!copyMinderLicenseFound)
            {
                // Random operands stop a fixed answer from being replayed. Masking with
                // int.MaxValue keeps each value non-negative.
                int[] algCode = new int[4];
                using (RandomNumberGenerator randGen = RandomNumberGenerator.Create())
                {
                    byte[] randBytes = new byte[16];
                    randGen.GetBytes(randBytes);
                    for (int i = 0; i < 4; i++)
                    {
                        algCode[i] = BitConverter.ToInt32(randBytes, i * 4) & int.MaxValue;
                    }
                }
                StringBuilder productCode = new StringBuilder();
                CMerror = CopyMinder.CM_CheckProtectionWithAlgorithm(0, 4, algCode, ref CMresult);
                CopyMinder.CM_GetProductCode(productCode);
                CopyMinder.CM_GetFeatures(ref CMfeatures);
                CopyMinder.CM_IsItTrial(ref CMtrial);
                japan = (CMfeatures == 1 || CMfeatures == 3);
                // The result must equal ((a0 + a1) * a2) - a3, computed with int overflow
                // wrapping, and the product code must be RHINO. Otherwise the check fails with
                // error 999. For example, a = 1, 2, 3, 4 gives (1+2)*3-4 = 5.
                if (productCode.ToString().CompareTo("RHINO") != 0 || CMresult != (((algCode[0] + algCode[1]) * algCode[2]) - algCode[3]))
                {
                    CMerror = 999;
                }
            }

            // Rendering also needs a feature level of 2 or more. Once a CopyMinder licence is
            // found, the stored CMerror and CMfeatures are reused without asking the key again.
            if (CMerror != 0 || (render && CMfeatures < 2))
            {
                return false;
            }
            return true;
        }
    }
}
