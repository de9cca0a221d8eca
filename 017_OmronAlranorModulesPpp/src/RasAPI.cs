using System;
using System.Collections.Generic;
using Microsoft.Win32;

using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;
using System.Data;

using System.Security.Cryptography;
using Omron.Alranor.Modules.Ppp.Common;

namespace Omron.Alranor.Modules.Ppp
{
    /// <summary>
    /// Holds only constants, nested types and static methods. Callers reach RAS through the public
    /// wrappers, while several raw externs stay private behind them.
    /// </summary>
    public class RasAPI
    {
        #region Delegates & Interface

        // This version of RasDialFunc is for use with the Windows 95 RasDial function.
        public delegate void RasDialFunc(
          UInt32 unMsg,
          RASCONNSTATE rasconnstate,
          Int32 dwError);

        /// <summary>
        /// Notifier shape for notifier type 1, which is the type the RasDial wrapper passes. RAS
        /// calls it with the connection handle, the state just reached and two error codes, both
        /// zero when the step succeeded.
        /// </summary>
        public delegate void RasDialFunc1(
          IntPtr hrasconn,
          UInt32 unMsg,
          RASCONNSTATE rascs,
          UInt32 dwError,
          UInt32 dwExtendedError);

        /// <summary>
        /// Notifier shape for notifier type 2, with a callback id and a subentry index in front.
        /// The RasDial wrapper always passes type 1, so a delegate of this shape does not fit that
        /// call.
        /// </summary>
        public delegate void RasDialFunc2(
          Int32 dwCallbackId,
          Int32 dwSubEntry,
          IntPtr hrasconn,
          UInt32 unMsg,
          RASCONNSTATE rascs,
          UInt32 dwError,
          UInt32 dwExtendedError);
        /// <summary>
        /// Same parameter shape as RasDialFunc, but the state arrives as a plain Int32.
        /// RASCONNSTATE values therefore come through as raw numbers, for example 0x2000 for
        /// RASCS_Connected.
        /// </summary>
        public delegate void Callback(uint unMsg, Int32 rasconnstate, Int32 dwError);

        #endregion

        #region Constants

        /// <summary>
        /// Max device type size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxDeviceType = 16;

        /// <summary>
        /// Max phone number size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxPhoneNumber = 128;

        /// <summary>
        /// Max IP address size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxIpAddress = 15;

        /// <summary>
        /// Max IPX address size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxIpxAddress = 21;

        /// <summary>
        /// Max entry name size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxEntryName = 256;

        /// <summary>
        /// Max device name size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxDeviceName = 128;

        /// <summary>
        /// Max callback number size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxCallbackNumber = RAS_MaxPhoneNumber;

        /// <summary>
        /// Max area code string size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxAreaCode = 10;

        /// <summary>
        /// Max PAD type size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxPadType = 32;

        /// <summary>
        /// Max X25 address size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxX25Address = 200;

        /// <summary>
        /// Max facilities size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxFacilities = 200;

        /// <summary>
        /// Max user data size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxUserData = 200;

        /// <summary>
        /// RAS API error code base.
        /// </summary>
        private const int RASBASE = 600;

        /// <summary>
        /// Max reply message size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxReplyMessage = 1024;

        /// <summary>
        /// Max dns suffix size including the terminating NULL.
        /// </summary>
        public const int RAS_MaxDnsSuffix = 256;

        /// <summary>
        /// Length of the fixed path buffers. RASCONN and RASENTRY use it as-is (260 characters),
        /// while RasEntryName.szPhonebookPath adds one (261).
        /// </summary>
        public const Int32 MAX_PATH = 260;

        /// <summary>
        /// RASDIALPARAMS adds one for the terminator to this limit and to PWLEN, giving
        /// 257-character buffers for user name and password.
        /// </summary>
        public const Int32 UNLEN = 256; // Maximum user name length

        public const Int32 PWLEN = 256; // Maximum password length

        /// <summary>
        /// szDomain gets DNLEN + 1 = 16 characters, so the marshaler cuts longer domain names to 15
        /// characters.
        /// </summary>
        public const Int32 DNLEN = 15; // Maximum domain name length


        #region RASEO

        #region RASEO - Available for Windows NT 4.0 or Later, for other Windows versions constants are prefixed with RASEO_ used for RASDIALPARAMS dwfOptions and RASENTRY dwfOptions

        /// <summary>
        /// Each RASEO value is a single bit, so options are combined with bitwise OR into
        /// RASENTRY.dwfOptions. For example, RASEO_UseCountryAndAreaCodes |
        /// RASEO_RemoteDefaultGateway gives 0x11.
        /// </summary>
        public const UInt32 RASEO_UseCountryAndAreaCodes = 0x00000001; // U - used
        public const UInt32 RASEO_SpecificIpAddr = 0x00000002; // SG - used make from RASEO_IpPrioritizeRemote - in first rasentry version used
        public const UInt32 RASEO_SpecificNameServers = 0x00000004; // SG - used make from RASEO_IpPrioritizeRemote - in first rasentry version used
        public const UInt32 RASEO_IpHeaderCompression = 0x00000008; // SG - used make from RASEO_IpPrioritizeRemote - in first rasentry version used
        public const UInt32 RASEO_RemoteDefaultGateway = 0x00000010; // SG - used make from RASEO_IpPrioritizeRemote - in first rasentry version used
        public const UInt32 RASEO_DisableLcpExtensions = 0x00000020; // SG
        public const UInt32 RASEO_TerminalBeforeDial = 0x00000040; // RPBF - used
        public const UInt32 RASEO_TerminalAfterDial = 0x00000080; // RPBF - used
        public const UInt32 RASEO_ModemLights = 0x00000100;
        public const UInt32 RASEO_SwCompression = 0x00000200; // SG
        public const UInt32 RASEO_RequireEncryptedPw = 0x00000400; // SG
        public const UInt32 RASEO_RequireMsEncryptedPw = 0x00000800; // SG
        public const UInt32 RASEO_RequireDataEncryption = 0x00001000; // SG
        public const UInt32 RASEO_NetworkLogon = 0x00002000; // SG
        public const UInt32 RASEO_UseLogonCredentials = 0x00004000; // SG
        public const UInt32 RASEO_PromoteAlternates = 0x00008000;
        public const UInt32 RASEO_SecureLocalFiles = 0x00010000; // SG
        public const UInt32 RASEO_RequireEAP = 0x00020000; // SG
        public const UInt32 RASEO_RequirePAP = 0x00040000; // SG
        public const UInt32 RASEO_RequireSPAP = 0x00080000; // SG
        public const UInt32 RASEO_Custom = 0x00100000; // SG
        public const UInt32 RASEO_PreviewPhoneNumber = 0x00200000;
        public const UInt32 RASEO_SharedPhoneNumbers = 0x00800000;
        public const UInt32 RASEO_PreviewUserPw = 0x01000000;
        public const UInt32 RASEO_PreviewDomain = 0x02000000;
        public const UInt32 RASEO_ShowDialingProgress = 0x04000000;
        public const UInt32 RASEO_RequireCHAP = 0x08000000; // SG
        public const UInt32 RASEO_RequireMsCHAP = 0x10000000; // SG
        public const UInt32 RASEO_RequireMsCHAP2 = 0x20000000; // - used if is not space or SG
        public const UInt32 RASEO_RequireW95MSCHAP = 0x40000000; // SG
        /// <summary>
        /// This is the top bit, 0x80000000, which is why these constants are UInt32: read as a
        /// signed Int32 the value would be negative.
        /// </summary>
        public const UInt32 RASEO_CustomScript = 0x80000000; // SG

        #endregion

        #region RASEO2 - Available for Windows NT 5.0 or Later, for other Windows versions constants are prefixed with RASEO2_ used for RASDIALPARAMS dwfOptions2 and RASENTRY dwfOptions2

        /// <summary>
        /// Second option word, combined the same way into RASENTRY.dwfOptions2. The bit values
        /// overlap with the RASEO ones, so each must go into the right field: 0x20 means
        /// RASEO2_Internet in dwfOptions2 but RASEO_DisableLcpExtensions in dwfOptions.
        /// </summary>
        public const UInt32 RASEO2_SecureFileAndPrint = 0x00000001; // SG 5.0 do not use
        public const UInt32 RASEO2_SecureClientForMSNet = 0x00000002; // SG
        public const UInt32 RASEO2_DontNegotiateMultilink = 0x00000004; // SG
        public const UInt32 RASEO2_DontUseRasCredentials = 0x00000008; // SG - used make from RASEO_IpPrioritizeRemote - in first rasentry version used
        public const UInt32 RASEO2_UsePreSharedKey = 0x00000010; // L2TP PSK-based IPSEC SG
        public const UInt32 RASEO2_Internet = 0x00000020; // Connection external - used (basic version use as vpn!)
        public const UInt32 RASEO2_DisableNbtOverIP = 0x00000040; // SG
        public const UInt32 RASEO2_UseGlobalDeviceSettings = 0x00000080; // SG
        public const UInt32 RASEO2_ReconnectIfDropped = 0x00000100; // SG 5.0 do not use
        public const UInt32 RASEO2_SharePhoneNumbers = 0x00000200; // SG

        #endregion

        #endregion

        #region RASNP - for ProjectionInfo

        /// <summary>
        /// Bits for RASENTRY.dwfNetProtocols, OR-ed together: IP alone is 0x4, and IP plus IPX is
        /// 0x6.
        /// </summary>
        public const int RASNP_NetBEUI = 0x00000001;
        public const int RASNP_Ipx = 0x00000002;
        public const int RASNP_Ip = 0x00000004;

        #endregion

        #region RASFP..

        /// <summary>
        /// Values for RASENTRY.dwFramingProtocol, chosen one at a time.
        /// </summary>
        public const int RASFP_Ppp = 0x00000001;
        public const int RASFP_Slip = 0x00000002;
        public const int RASFP_Ras = 0x00000004;

        #endregion

        #region RASDT -  RASENTRY dwType

        // RASENTRY dwType
        //

        //
        // Dial-up device
        //
        public const string RASDT_Modem = "modem";
        /// <summary>
        /// Device type strings for the szDeviceType fields. Those fields hold RAS_MaxDeviceType + 1
        /// = 17 characters, so every value listed here fits.
        /// </summary>
        public const string RASDT_Isdn = "isdn";
        public const string RASDT_X25 = "x25";
        public const string RASDT_Vpn = "vpn";
        public const string RASDT_Pad = "pad";
        public const string RASDT_Generic = "GENERIC";
        public const string RASDT_Serial = "SERIAL";
        public const string RASDT_FrameRelay = "FRAMERELAY";
        public const string RASDT_Atm = "ATM";
        public const string RASDT_Sonet = "SONET";
        public const string RASDT_SW56 = "SW56";
        public const string RASDT_Irda = "IRDA";
        public const string RASDT_Parallel = "PARALLEL";
        public const string RASDT_PPPoE = "PPPoE";

        #endregion

        #region RASET - RASENTRY dwType

        //
        // Entry types  
        //

        public const int RASET_Phone = 1;
        /// <summary>
        /// Entry kinds stored in RASENTRY.dwType.
        /// </summary>
        public const int RASET_Vpn = 2;
        public const int RASET_Direct = 3;
        public const int RASET_Internet = 4;
        /// <summary>
        /// Declared uint while RASENTRY.dwType is int, so assigning this value needs an explicit
        /// cast.
        /// </summary>
        public const uint RASET_Broadband = 5;

        #endregion

        #region RASCN Flags

        /// <summary>
        /// Flags for RasConnectionNotification; the wrapper below passes only RASCN_Disconnection
        /// (0x2).
        /// </summary>
        public const int RASCN_Connection = 0x00000001;
        public const int RASCN_Disconnection = 0x00000002;
        public const int RASCN_BandwidthAdded = 0x00000004;
        public const int RASCN_BandwidthRemoved = 0x00000008;

        #endregion

        #region RASEDM RASENTRY dwDialMode

        //Defines modes used when dialing a multilink (multiple subentry) connection. 

        public const int RASEDM_DialAll = 1;

        /// <summary>
        /// Dials extra subentries only as they are needed, in contrast to RASEDM_DialAll (1), which
        /// dials all of them.
        /// </summary>
        public const int RASEDM_DialAsNeeded = 2;

        #endregion

        #region RASIDS

        /// <summary>
        /// All 32 bits set. As an unsigned value it does not fit an int field of RASENTRY without
        /// an unchecked cast.
        /// </summary>
        public const uint RASIDS_Disabled = 0xffffffff;

        public const uint RASIDS_UseGlobalValue = 0;

        #endregion

        #endregion

        #region Debug-Utils

        /// <summary>
        /// Writes a key=value pair into a named section of an INI-style file and returns non-zero
        /// on success. RasSetEntryProperties uses it to put extra keys into an entry's section of
        /// the phonebook file and does not check the result.
        /// </summary>
        [DllImport("KERNEL32.DLL")]
        public static extern uint WritePrivateProfileString(
                    string lpAppName,     // points to section name
                    string lpKeyName,     // points to key name
                    string lpString,      // points to string to add
                    string lpFileName     // points to initialization file
        );

        #endregion

        #region CheckResult

        /// <summary>
        /// Turns a RAS return code into an exception. Zero passes silently; any other code throws
        /// PppException with the code and a message such as "[RasDeleteEntry] " followed by the RAS
        /// text for that code. The first PppException argument is always 0 here.
        /// </summary>
        private static void CheckResult(uint error, string func)
        {
            if (error != 0)
                throw new PppException(0, error, "[" + func + "] " + RasGetErrorString(error));
        }

        #endregion

        #region RasDial

        /// <summary>
        /// Native dial call. A null extensions block and a null phonebook select the defaults. With
        /// a notifier supplied, the call returns once dialing has started, progress arrives through
        /// the callback, and the connection handle comes back in lphRasConn.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RasDial( [In] RASDIALEXTENSIONS lpRasDialExtensions,
                                            [In] String lpszPhonebook,
                                            [In] RASDIALPARAMS lpRasDialParams,
                                            UInt32 dwNotifierType,
                                            Delegate lpvNotifier,
                                            ref IntPtr lphRasConn);

        /// <summary>
        /// Dials with no extensions and notifier type 1, so DialFuncDelegate must have the
        /// RasDialFunc1 signature. The caller must keep the delegate referenced until dialing ends,
        /// because the function pointer handed to RAS does not keep it alive for the garbage
        /// collector. hrasconn should start as IntPtr.Zero and holds the new handle afterwards. The
        /// return code is passed back unchecked, so the caller decides how to treat values such as
        /// RASError.ERROR_DIAL_ALREADY_IN_PROGRESS (756).
        /// </summary>
        public static uint RasDial(string phonebook,
                                [In] RASDIALPARAMS rasDialParams,
                                Delegate DialFuncDelegate,
                                ref IntPtr hrasconn)
        {
            return RasDial(null, phonebook, rasDialParams, 1, DialFuncDelegate, ref hrasconn);
        }

        #endregion

        #region RasHangUp

        /// <summary>
        /// Ends the connection for a handle from RasDial or RasEnumConnections. The code is
        /// returned raw rather than passed through CheckResult.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasHangUp(IntPtr hrasconn);
        #endregion

        #region RasGetErrorString

        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RasGetErrorString(uint uErrorValue, StringBuilder lpszErrorString, [In] Int32 cBufSize);

        /// <summary>
        /// Returns the RAS message for a code, or an empty string for 0 (RASError.SUCCESS). The
        /// native lookup fills a 512-character buffer. If the lookup fails, the local throw is
        /// caught and a fallback text is built instead, for example code 633 gives "Error code:633,
        /// Unknown RAS Exception". Any other exception inside the try is reported the same way with
        /// its own message, so this method does not throw.
        /// </summary>
        public static string RasGetErrorString(uint errorCode)
        {
            string errorStr = "";
            if (errorCode != (uint)RASError.SUCCESS)
            {
                try
                {
                    StringBuilder sb = new StringBuilder(512);
                    if (RasGetErrorString(errorCode, sb, sb.Capacity) != 0)
                        throw new Exception("Unknown RAS Exception");
                    errorStr = sb.ToString();
                }
                catch (Exception ex)
                {
                    errorStr = string.Format("Error code:{0}, {1}", errorCode, ex.Message);
                }
            }
            return errorStr;
        }

        #endregion

        #region RasEnumConnections

        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RasEnumConnections([In, Out] RASCONN[] lprasconn,
                                                        ref Int32 lpcb,
                                                        out Int32 lpcConnections);

        /// <summary>
        /// Enumerates active connections in two passes. The first call offers room for one RASCONN
        /// to learn the count; the second offers count × SizeOf(RASCONN) bytes. Only element 0
        /// needs dwSize, because RAS reads the structure version from the first entry. Return codes
        /// are not checked, so no connections, a second pass reporting none, or a failing call all
        /// end as null, never as an empty array. Example: with three connections the first call
        /// reports 3, size becomes 3 × SizeOf(RASCONN), and the second call fills all three.
        /// </summary>
        public static RASCONN[] RasEnumConnections()
        {
            RASCONN[] connArr = new RASCONN[1];
            // dwSize must be set before the call; without it RAS cannot tell which structure
            // layout it was given.
            connArr[0].dwSize = (uint)Marshal.SizeOf(typeof(RASCONN));
            connArr[0].hrasconn = IntPtr.Zero;
            int size = Marshal.SizeOf(typeof(RASCONN));
            int nConnections = 0;
            // Only the reported count is used from this call. With exactly one connection this
            // call already succeeds, yet the array is rebuilt and the call repeated.
            RasEnumConnections(connArr, ref size, out nConnections);
            if (nConnections != 0)
            {
                connArr = new RASCONN[nConnections];
                connArr[0].dwSize = (uint)Marshal.SizeOf(typeof(RASCONN));
                connArr[0].hrasconn = IntPtr.Zero;
                size = Marshal.SizeOf(typeof(RASCONN)) * nConnections;
                RasEnumConnections(connArr, ref size, out nConnections);
                if (nConnections != 0)
                    return connArr;
            }
            return null;
        }

        #endregion

        #region RasEnumDevices

        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RasEnumDevices([In, Out] RASDEVINFO[] lpRasDevInfo,
                                                    ref Int32 lpcb,
                                                    out Int32 lpcDevices);

        /// <summary>
        /// Same two-pass pattern as RasEnumConnections, here for the RAS-capable devices. Returns
        /// null when none are found or the call fails.
        /// </summary>
        public static RASDEVINFO[] RasEnumDevices()
        {
            RASDEVINFO[] rasDev = new RASDEVINFO[1];
            rasDev[0].dwSize = Marshal.SizeOf(typeof(RASDEVINFO));
            int size = Marshal.SizeOf(typeof(RASDEVINFO));
            int count = 0;
            RasEnumDevices(rasDev, ref size, out count);
            if (count != 0)
            {
                rasDev = new RASDEVINFO[count];
                rasDev[0].dwSize = Marshal.SizeOf(typeof(RASDEVINFO));
                size = Marshal.SizeOf(typeof(RASDEVINFO)) * count;
                // count is cleared so that a second call that writes nothing reads as zero and
                // leads to null.
                count = 0;
                RasEnumDevices(rasDev, ref size, out count);
                if (count != 0)
                    return rasDev;
            }
            return null;
        }

        #endregion

        #region RasGetConnectStatus

        /// <summary>
        /// Fills a class-based RASCONNSTATUS, whose dwSize is already set by its initializer. After
        /// a zero return the caller reads rasconnstate and dwError.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasGetConnectStatus(IntPtr hrasconn, [In, Out] RASCONNSTATUS lprasconnstatus);

        #endregion

        #region RasConnectionNotification

        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RasConnectionNotification(IntPtr hrasconn, IntPtr hEvent, uint dwFlags);

        /// <summary>
        /// Registers hEvent, a caller-owned event handle, to be signaled when the given connection
        /// drops. The flag is fixed to RASCN_Disconnection, and a non-zero result throws
        /// PppException through CheckResult.
        /// </summary>
        public static void RasConnectionNotification(IntPtr hrasconn, IntPtr hEvent)
        {
            CheckResult(RasConnectionNotification(hrasconn, hEvent, RASCN_Disconnection), "RasConnectionNotification");
        }

        #endregion

        #region RasGetEntryDialParams

        /// <summary>
        /// Reads the saved dial parameters for the entry named in lprasdialparams.szEntryName.
        /// lpfPassword reports whether a saved password came back, and the code is returned
        /// unchecked.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasGetEntryDialParams(string lpszPhonebook,     // pointer to full path and
                                                        // file name                     
                                                [In, Out] RASDIALPARAMS lprasdialparams, // buffer to receive entry data
                                                out bool lpfPassword);  // retrieves saved password


        #endregion

        #region RasSetEntryDialParams

        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RasSetEntryDialParams(string lpszPhonebook,     // pointer to full path and
                                                    // file name                     
                                                 [In, Out] RASDIALPARAMS lprasdialparams,   // buffer to receive entry data
                                                 bool lpfPassword);  // retrieves saved password

        // use default phonebook for windows
        public static void RasSetEntryDialParams(string phonebook, [In, Out] RASDIALPARAMS rasDialParams)
        {
            // false is passed as the last flag, so the password in rasDialParams is stored rather
            // than removed. A non-zero result throws through CheckResult.
            CheckResult(RasSetEntryDialParams(phonebook, rasDialParams, false), "RasSetEntryDialParams");
        }

        #endregion

        #region RasGetConnectionStatistics

        /// <summary>
        /// Fills a RasStats block for a live connection and returns the RAS code unchecked.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasGetConnectionStatistics(IntPtr hRasConn, [In, Out] RasStats lpStatistics);

        /// <summary>
        /// Statistics layout of fifteen Int32 fields, so the dwSize initializer gives 60 bytes,
        /// which RAS uses to check the version.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class RasStats
        {
            public Int32 dwSize = Marshal.SizeOf(typeof(RasStats));
            public Int32 dwBytesXmited;
            public Int32 dwBytesRcved;
            public Int32 dwFramesXmited;
            public Int32 dwFramesRcved;
            public Int32 dwCrcErr;
            public Int32 dwTimeoutErr;
            public Int32 dwAlignmentErr;
            public Int32 dwHardwareOverrunErr;
            public Int32 dwFramingErr;
            public Int32 dwBufferOverrunErr;
            public Int32 dwCompressionRatioIn;
            public Int32 dwCompressionRatioOut;
            public Int32 dwBps;
            public Int32 dwConnectDuration;
        }

        #endregion

        #region RasEnumEntries

        /// <summary>
        /// Lists phonebook entries; a null phonebook selects the default one. When the buffer is
        /// too small, RAS writes the needed byte count back into lpcb, and IsExistEntry relies on
        /// that between its two calls.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasEnumEntries(IntPtr reserved,   // reserved, must be NULL
                                         string lpszPhonebook, // pointer to full path and
                                                               // entry name
                                  [In, Out] RasEntryName[] lprasentryname, // buffer to receive
                                                                              // entry names
                                         ref Int32 lpcb,   // size in bytes of buffer
                                         out Int32 lpcEntries); // number of entries written 
                                                                // to buffer

        #endregion

        #region RasGetEntryProperties

        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasGetEntryProperties(string lpszPhonebook,   // pointer to full path and
                                                                                // entry name
                                            string lpszEntry,       // pointer to entry name
                                            [In, Out] RASENTRY[] lpRasEntry, // buffer to receive entry data
                                            ref Int32 lpdwEntryInfoSize,// size in bytes of lpRasEntry
                                            Int32 lpbDeviceInfo,    // buffer to receive device-specific data 
                                            Int32 lpdwDeviceInfoSize); // size in bytes of lpbDeviceInfo 


        /// <summary>
        /// Overload for callers that allocate the RASENTRY memory themselves and pass its address.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasGetEntryProperties(string lpszPhonebook,   // pointer to full path and
                                                                                // entry name
                                            string lpszEntry,       // pointer to entry name
                                            IntPtr lpRasEntry, // buffer to receive entry data
                                            ref Int32 lpdwEntryInfoSize,// size in bytes of lpRasEntry
                                            out byte[] lpbDeviceInfo,    // buffer to receive device-specific data 
                                            Int32 lpdwDeviceInfoSize); // size in bytes of lpbDeviceInfo 

        #endregion

        #region RasSetEntryProperties

        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RasSetEntryProperties(string lpszPhonebook,  // pointer to full path and entry name
                                                string lpszEntry,  // pointer to entry name
                                                [In, Out] ref RASENTRY lpRasEntry, // buffer that contains entry data
                                                Int32 dwEntryInfoSize, // size in bytes of buffer 
                                                [In, Out] ref Byte[] lpbDeviceInfo, // pointer to device-specific data
                                                Int32 dwDeviceInfoSize); // size in bytes of buffer 

        /// <summary>
        /// Raw-buffer overload: lpRasEntry points to memory the caller prepared. Passing 0 for both
        /// device-info arguments sends no device-specific data.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasSetEntryProperties(string lpszPhonebook,  // pointer to full path and entry name
                                                string lpszEntry,  // pointer to entry name
                                                IntPtr lpRasEntry, // buffer that contains entry data
                                                Int32 dwEntryInfoSize, // size in bytes of buffer 
                                                Int32 lpbDeviceInfo, // pointer to device-specific data
                                                Int32 dwDeviceInfoSize); // size in bytes of buffer 

        #endregion

        #region RasValidateEntryName

        /// <summary>
        /// Checks an entry name against a phonebook. The code is returned for the caller to
        /// interpret, with 0 meaning the name is valid and not yet taken.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        public static extern uint RasValidateEntryName(string lpszPhonebook,    // pointer to full path and entry name
                                                        string lpszEntry);      // pointer to entry name

        #endregion

        #region RasDeleteEntry

        /// <summary>
        /// Removes an entry from a phonebook; wrapped by DeleteEntry, which adds the registry
        /// cleanup.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RasDeleteEntry(string lpszPhonebook, // path and file name of the phone-book file 
                                                  string lpszEntry);  // pointer to an entry name

        #endregion

        #region RasGetProjectionInfo

        /// <summary>
        /// Projection query wrapped by the public RasGetProjectionInfo below; lpcb carries the
        /// buffer size in and out.
        /// </summary>
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
        private static extern uint RasGetProjectionInfo(IntPtr hrasconn, Int32 rasprojection,
                                            [In, Out] RASPPPIP lpprojection,
                                            ref uint lpcb);

        #endregion

        #region write profile

        /// <summary>
        /// Gives minimal HKEY_LOCAL_MACHINE access through raw advapi32 handles, with an access
        /// mask that selects the 32- or 64-bit registry view. A handle returned by OpenSubKey stays
        /// open until it is passed to Close. The entry-cleanup methods below use it.
        /// </summary>
        internal static class Win32LocalMachineRegistry
        {
            #region Native Constants

            /// <summary>
            /// KEY_ALL_ACCESS - Combination of all key access rights
            /// </summary>
            private const uint KEY_ALL_ACCESS = 0xF003F;

            /// <summary>
            /// KEY_WOW64_64KEY - Access the 64-bit view of the registry
            /// </summary>
            private const uint KEY_WOW64_64KEY = 0x100;

            /// <summary>
            /// KEY_WOW64_32KEY - Access the 32-bit view of the registry
            /// </summary>
            private const uint KEY_WOW64_32KEY = 0x200;

            /// <summary>
            /// Access desired will be calculated on runtime depending on OS architecture
            /// </summary>
            private static uint Key_All_Access
            {
                // Computed on each read. It opens the Environment key through the managed API,
                // reads PROCESSOR_ARCHITECTURE and adds one WOW64 flag. A 32-bit process on a
                // non-x86 system gets 0xF003F | 0x100 = 0xF013F; every other case gets 0xF003F |
                // 0x200 = 0xF023F. If the key or the value is missing, dereferencing null throws
                // here, and the exception propagates out of OpenSubKey.
                get
                {
                    uint keyRights = KEY_ALL_ACCESS;
                    // Open environment section of registry
                    RegistryKey archSection = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Session Manager\Environment");

                    // Try to get the processor architecture to determine if current process is 32-bit
                    var processorArchitecture = archSection.GetValue("PROCESSOR_ARCHITECTURE") as string;
                    // Closed right after the read, so the managed handle does not outlive this
                    // property call.
                    archSection.Close();
                    // ToLowerInvariant makes the check case-insensitive: "AMD64" and "amd64" both
                    // count as non-x86. IntPtr.Size is 4 only in a 32-bit process.
                    if (processorArchitecture.ToLowerInvariant() != "x86" && IntPtr.Size == 4)
                    {
                        // This system is 64-bit, but the current process is 32-bit
                        // The the KEY_WOW64_64KEY value is used, so the key for the 64-bit view of the registry is opened
                        keyRights |= KEY_WOW64_64KEY;
                    }
                    else
                    {
                        // This system is 64-bit and the current process is also 64-bit or the system is 32-bit
                        // The the KEY_WOW64_32KEY value is used, so the key for the 32-bit view of the registry is opened
                        keyRights |= KEY_WOW64_32KEY;
                    }
                    return keyRights;
                }
            }
            #endregion Native Constants

            #region REG API's

            /// <summary>
            /// The Registry API's
            /// </summary>
            
            [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
            private static extern int RegOpenKeyEx(
              UIntPtr hkey,
              [MarshalAs(UnmanagedType.LPWStr)] String lpSubKey,
              uint ulOptions,
              uint samDesired,
              out UIntPtr phkResult);

            [System.Runtime.InteropServices.DllImport("advapi32.dll")]
            private static extern int RegCloseKey(UIntPtr hKey);

            /// <summary>
            /// lpcbName is counted in characters and works both ways: the buffer size on the way
            /// in, the length of the returned name on the way out.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            private static extern int RegEnumKeyEx(
                UIntPtr hkey,
                UInt32 index,
                StringBuilder lpName,
                ref UInt32 lpcbName,
                IntPtr reserved,
                IntPtr lpClass,
                IntPtr lpcbClass,
                out Int64 lpftLastWriteTime);

            /// <summary>
            /// lpcbData is counted in bytes and is both the buffer size in and the data size out.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            private static extern int RegQueryValueEx(
                UIntPtr hkey,
                [MarshalAs(UnmanagedType.LPWStr)]String lpValueName,
                IntPtr lpReserved,
                out uint lpType,
                StringBuilder lpData,
                ref uint lpcbData);

            /// <summary>
            /// Deletes only a key that has no subkeys of its own; lpSubKey is relative to hkey.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("advapi32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
            private static extern int RegDeleteKey(
                UIntPtr hkey,
                [MarshalAs(UnmanagedType.LPWStr)]String lpSubKey);
            #endregion REG API's

            #region Methods

            /// <summary>
            /// Opens a sub key of HKEY_LOCAL_MACHINE.
            /// </summary>
            /// <param name="keyName">Sub key to open.</param>
            /// <returns>Returns the opened key, or <see cref="UIntPtr.Zero"/> on failure.</returns>
            internal static UIntPtr OpenSubKey(string keyName)
            {
                // 0x80000002 is the predefined HKEY_LOCAL_MACHINE handle, so keyName is relative
                // to that hive. On any non-zero status the result is UIntPtr.Zero, which every
                // other helper here treats as nothing to do.
                UIntPtr ret = new UIntPtr(0x80000002u);
                UIntPtr hResult;
                if (RegOpenKeyEx(ret, keyName, 0, Key_All_Access, out hResult) != 0)
                {
                    hResult = UIntPtr.Zero;
                }
                return hResult;
            }

            /// <summary>
            /// Gets name of all subkeys of opened key.
            /// </summary>
            /// <param name="regkey">Opened key.</param>
            /// <returns>Returns all key names.</returns>
            internal static string[] GetSubKeyNames(UIntPtr regKey)
            {
                // Enumerates by index from 0 until RegEnumKeyEx returns non-zero. That covers both
                // the end of the list and any error, so a failure part-way returns the names found
                // so far. A zero handle yields an empty array.
                var list = new List<string>();
                if (regKey != UIntPtr.Zero)
                {
                    uint count = 0;
                    while (true)
                    {
                        // Reset on every pass because the call overwrites it with the length of
                        // the name just read. RASEO_RequireEncryptedPw is 0x400, that is 1024, the
                        // same as the StringBuilder capacity taken from RAS_MaxReplyMessage.
                        uint size = RASEO_RequireEncryptedPw;
                        long timeStamp;
                        StringBuilder name = new StringBuilder(RAS_MaxReplyMessage);
                        if (RegEnumKeyEx(regKey, count, name, ref size, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out timeStamp) != 0)
                            break;
                        list.Add(name.ToString());
                        ++count;
                    }
                }

                return list.ToArray();
            }

            /// <summary>
            /// Gets string value.
            /// </summary>
            /// <param name="regKey">Opened key.</param>
            /// <param name="valueName">Value name.</param>
            /// <returns>Returns value.</returns>
            internal static string GetValueByString(UIntPtr regKey, string valueName)
            {
                // Returns an empty string for a zero handle. Otherwise it returns whatever text
                // RegQueryValueEx left in the buffer; its status is not checked, so a missing
                // value also comes back empty.
                string val = string.Empty;
                if (regKey != UIntPtr.Zero)
                {
                    uint type = (uint)RegistryValueKind.String;
                    // dataSize is in bytes. With two-byte Unicode characters, 1024 bytes hold at
                    // most 511 characters plus the terminator, although the StringBuilder has room
                    // for 1024 characters.
                    uint dataSize = RASEO_RequireEncryptedPw;
                    StringBuilder sb = new StringBuilder(RAS_MaxReplyMessage);

                    RegQueryValueEx(regKey, valueName, IntPtr.Zero, out type, sb, ref dataSize);
                    
                    val = sb.ToString();
                }

                return val;
            }

            /// <summary>
            /// Delets sub rgistry key.
            /// </summary>
            /// <param name="regKey">Registry to delete from.</param>
            /// <param name="keyName">Key to delete.</param>
            internal static void DeleteSubKey(UIntPtr regKey, string keyName)
            {
                // The status from RegDeleteKey is ignored, so a key that still has subkeys, or one
                // already gone, is left without any error.
                if (regKey != UIntPtr.Zero)
                {
                    RegDeleteKey(regKey, keyName);
                }
            }

            /// <summary>
            /// Closes registry key.
            /// </summary>
            /// <param name="regKey">Registry to close.</param>
            internal static void Close(UIntPtr regKey)
            {
                // Zeroing regKey clears only this method's copy of the handle. That is why callers
                // reset their own variables after Close, so their finally blocks do not close the
                // same handle again.
                if (regKey != UIntPtr.Zero)
                {
                    RegCloseKey(regKey);
                    regKey = UIntPtr.Zero;
                }
            }
            #endregion
        }
        #endregion

        #region RasSetEntryProperties

        /// <summary>
        /// Response from <see cref="RasDial"/>.
        /// </summary>
        public enum RASError : int
        {
            /// <summary>
            /// RAS return codes expressed as offsets from RASBASE (600): ERROR_PORT_NOT_AVAILABLE
            /// is 633 and ERROR_DIAL_ALREADY_IN_PROGRESS is 756. CheckResult and RasGetErrorString
            /// take the uint form, so comparisons need a cast such as (uint)RASError.PENDING.
            /// </summary>
            SUCCESS = 0,
            PENDING = (RASBASE + 0),
            ERROR_PORT_NOT_AVAILABLE = (RASBASE + 33),
            ERROR_NO_CONNECTION = (RASBASE + 68),
            ERROR_PPP_NO_PROTOCOLS_CONFIGURED = (RASBASE + 120),
            ERROR_PPP_NO_RESPONSE = (RASBASE + 121),
            ERROR_DIAL_ALREADY_IN_PROGRESS = (RASBASE + 156),
            /// <summary>
            /// Written as 635 + 162, which is 797.
            /// </summary>
            ERROR_CONNECTING_DEVICE_NOT_FOUND = (635 + 162)
            ,
        }

        public enum RASEntryType : int
        {
            ET_None = 0,
            ET_Require = 1,
            ET_RequireMax = 2,
            ET_Optional = 3,
        }

        /// <summary>
        /// Creates or updates an entry in two steps. First the RAS call stores rasEntry and throws
        /// PppException on failure; only then are extra keys written into the entry's section of
        /// the phonebook file, so the section exists before it is patched. The caller must set
        /// rasEntry.dwSize; the size argument is the marshaled size of the struct. Errors in the
        /// second step are swallowed, so the entry can exist without the extra keys.
        /// </summary>
        public static void RasSetEntryProperties(string phonebook, string entryName,
                                                ref RASENTRY rasEntry, string speed)
        {
            // No device-specific data is sent: the array stays null and its size argument is 0.
            Byte[] deviceInfo = null;

            CheckResult(RasSetEntryProperties(phonebook, entryName,
                                                ref rasEntry, Marshal.SizeOf(rasEntry), ref deviceInfo, 0), "RasSetEntryProperties");

            try
            {
                // A null or empty phonebook is mapped to rasphone.pbk under the all-users
                // application data folder, so the INI writes have a concrete file to target.
                if (string.IsNullOrEmpty(phonebook)) phonebook = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                    + @"\Microsoft\Network\Connections\Pbk\rasphone.pbk";
                // speed is compared exactly: only "Full" writes "12000000", and any other value,
                // null included, writes "480000000". Each write replaces an existing key of the
                // same name in the section.
                WritePrivateProfileString(entryName, "ConnectBPS", speed == "Full" ? "12000000" : "480000000", phonebook);
                // These keys get fixed values on every call, so different values set for them
                // elsewhere are overwritten each time the entry is saved.
                WritePrivateProfileString(entryName, "ShareMsFilePrint", "0", phonebook);
                WritePrivateProfileString(entryName, "BindMsNetClient", "0", phonebook);
                WritePrivateProfileString(entryName, "IpNBTFlags", "0", phonebook);
                WritePrivateProfileString(entryName, "ms_msclient", "0", phonebook);
                WritePrivateProfileString(entryName, "ms_server", "0", phonebook);
                WritePrivateProfileString(entryName, "DisableClassBasedDefaultRoute", "1", phonebook);
            }
            catch
            { }
        }

        #endregion

        #region RasEnumEntries

        /// <summary>
        /// Checks whether the phonebook contains the entry.
        /// </summary>
        /// <param name="phonebook"></param>
        /// <param name="entry"></param>
        /// <returns></returns>
        public static bool IsExistEntry(string phonebook, string entry)
        {
            // Two-pass enumeration like RasEnumConnections. Here every element's dwSize is set
            // before the second call, and size keeps the byte count the first call wrote back.
            // Matching uses string ==, which is ordinal and case-sensitive, so "Office" does not
            // match "office". Return codes are ignored, so a failing enumeration reads as false.
            int size = Marshal.SizeOf(typeof(RasEntryName));
            int count = 0;
            RasEntryName[] entries = new RasEntryName[1];
            entries[0].dwSize = Marshal.SizeOf(typeof(RasEntryName));

            RasEnumEntries(IntPtr.Zero, phonebook, entries, ref size, out count);
            if (count != 0)
            {
                entries = new RasEntryName[count];
                for (int i = 0; i < count; i++)
                    entries[i].dwSize = Marshal.SizeOf(typeof(RasEntryName));

                RasEnumEntries(IntPtr.Zero, phonebook, entries, ref size, out count);
                for (int i = 0; i < count; i++)
                    if (entries[i].szEntryName == entry) return true;
            }

            return false;
        }

        #endregion

        #region RasDeleteEntry

        /// <summary>
        /// Removes the RAS entry first, so a failure throws before any registry change. On Windows
        /// major version 6 or later, network-list profiles with the same description are then
        /// removed too; errors there are swallowed inside DeleteConfiguration.
        /// </summary>
        public static void DeleteEntry(string phonebook, string entryName)
        {
            CheckResult(RasDeleteEntry(phonebook, entryName), "RasDeleteEntry");

            if (Environment.OSVersion.Version.Major >= 6)
            {
                DeleteConfiguration(entryName);
            }
        }

        /// <summary>
        /// Scans every profile under NetworkList\Profiles and deletes each one whose Description
        /// equals entryName, then removes the matching Unmanaged signature using the profile's key
        /// name. Subkey names are collected before the loop, so deleting keys during the loop does
        /// not shift the enumeration indexes. All exceptions, including those from the access-mask
        /// lookup, are caught and dropped, and the finally block closes any handle still open.
        /// </summary>
        private static void DeleteConfiguration(string entryName)
        {
            UIntPtr profileListReg = UIntPtr.Zero;
            UIntPtr profileReg = UIntPtr.Zero;

            try
            {
                //Deleting profile configuration.
                profileListReg = Win32LocalMachineRegistry.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkList\Profiles");

                if (profileListReg != UIntPtr.Zero)
                {
                    var subKeys = Win32LocalMachineRegistry.GetSubKeyNames(profileListReg);

                    foreach (var subKeyItem in subKeys)
                    {
                        //Open profile sub key
                        profileReg = Win32LocalMachineRegistry.OpenSubKey(
                            @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkList\Profiles\" + subKeyItem);

                        if (profileReg != UIntPtr.Zero)
                        {
                            string profName = Win32LocalMachineRegistry.GetValueByString(profileReg, "Description");

                            // Closing before the comparison and zeroing the variable keeps at most
                            // one profile handle open and stops the finally block from closing it
                            // a second time.
                            Win32LocalMachineRegistry.Close(profileReg);
                            profileReg = UIntPtr.Zero;

                            if (profName == entryName)
                            {
                                // Deleted through the open Profiles handle by its relative name.
                                // RegDeleteKey gives no error here if the key has subkeys, and the
                                // signature cleanup runs either way.
                                Win32LocalMachineRegistry.DeleteSubKey(profileListReg, subKeyItem);
                                DeleteUnmanagedKey(subKeyItem);    // This key is used to store the logon or logoff assignment information
                            }
                        }
                    }
                }
            }
            catch { }
            finally
            {
                if (profileListReg != UIntPtr.Zero)
                {
                    Win32LocalMachineRegistry.Close(profileListReg);
                }

                if (profileReg != UIntPtr.Zero)
                {
                    Win32LocalMachineRegistry.Close(profileReg);
                }
            }
        }

        /// <summary>
        /// Removes the first Unmanaged signature whose ProfileGuid value equals the given profile
        /// key name, then stops; null or empty input does nothing. It uses the same open, read,
        /// close and finally pattern as DeleteConfiguration.
        /// </summary>
        private static void DeleteUnmanagedKey(string profile)
        {
            UIntPtr systemReg = UIntPtr.Zero;
            UIntPtr unmanagedReg = UIntPtr.Zero;

            try
            {
                if (!string.IsNullOrEmpty(profile))
                {

                    //Deleting unmanaged configuration.
                    systemReg = Win32LocalMachineRegistry.OpenSubKey(
                        @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkList\Signatures\Unmanaged");
                    if (systemReg != UIntPtr.Zero)
                    {
                        var subKeys = Win32LocalMachineRegistry.GetSubKeyNames(systemReg);

                        foreach (var subKeyItem in subKeys)
                        {
                            // open unmanaged sub key
                            unmanagedReg = Win32LocalMachineRegistry.OpenSubKey(
                                @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\NetworkList\Signatures\Unmanaged\" + subKeyItem);

                            if (unmanagedReg != UIntPtr.Zero)
                            {
                                string profileGuid = Win32LocalMachineRegistry.GetValueByString(unmanagedReg, "ProfileGuid");

                                Win32LocalMachineRegistry.Close(unmanagedReg);
                                unmanagedReg = UIntPtr.Zero;

                                // The comparison is ordinal and case-sensitive, so the GUID text
                                // must match exactly as stored under both keys.
                                if (profileGuid == profile)
                                {
                                    Win32LocalMachineRegistry.DeleteSubKey(systemReg, subKeyItem);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch { }
            finally
            {
                if (systemReg != UIntPtr.Zero)
                {
                    Win32LocalMachineRegistry.Close(systemReg);
                }

                if (unmanagedReg != UIntPtr.Zero)
                {
                    Win32LocalMachineRegistry.Close(unmanagedReg);
                }
            }
        }

        #endregion

        #region RasGetProjectionInfo

        /// <summary>
        /// Queries the IP projection of a connected handle. Any failure, including a non-zero RAS
        /// code turned into an exception by CheckResult, returns null instead of throwing. The size
        /// passed in is the marshaled size of RASPPPIP, the same value its dwSize initializer
        /// holds.
        /// </summary>
        public static RASPPPIP RasGetProjectionInfo(IntPtr hrasconn)
        {
            try
            {
                RASPPPIP projection = new RASPPPIP();
                uint size = (uint)Marshal.SizeOf(typeof(RASPPPIP));

                CheckResult(RasGetProjectionInfo(hrasconn, (Int32)RASPROJECTION.RASP_PppIp, projection, ref size),
                                                        "RasGetProjectionInfo");
                return projection;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Projection codes for the rasprojection argument; only RASP_PppIp is requested here.
        /// </summary>
        public enum RASPROJECTION : uint
        {
            RASP_Amb = 0x10000,
            RASP_PppNbf = 0x803F,
            RASP_PppIpx = 0x802B,
            RASP_PppIp = 0x8021,
            RASP_PppIpv6 = 0x8057,
            RASP_PppCcp = 0x80FD,
            RASP_PppLcp = 0xC021,
            RASP_Slip = 0x20000,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class RASPPPIP
        {
            /// <summary>
            /// readonly, so callers cannot change the size value RAS uses to check the layout.
            /// </summary>
            public readonly uint dwSize = (uint)Marshal.SizeOf(typeof(RASPPPIP));
            public uint dwError;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxIpAddress + 1))]
            public string szIpAddress;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxIpAddress + 1))]
            public string szServerIpAddress;

            public uint dwOptions;
            public uint dwServerOptions;
        }

        #endregion

        /// <summary>
        /// Its two private 32-bit halves give RASCONN the correct size at that position; managed
        /// code cannot read them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct LUID
        {
            private UInt32 LowPart;
            private UInt32 HighPart;
        }

        /// <summary>
        /// Four fields make 16 bytes, with Data4 marshaled inline as exactly 8 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct GUID
        {
            public UInt32 Data1;
            public UInt16 Data2;
            public UInt16 Data3;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Byte[] Data4;
        }

        /// <summary>
        /// EAP block embedded in RASDIALEXTENSIONS. Both fields default to zero, which passes no
        /// EAP data.
        /// </summary>
        public struct RASEAPINFO
        {
            public UInt32 dwSizeofEapInfo;
            public Int32 pbEapInfo;
        }

        /// <summary>
        /// Declared as a class so it is passed by reference. The RasDial wrapper passes null in its
        /// place.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class RASDIALEXTENSIONS
        {
            public readonly int dwSize = Marshal.SizeOf(typeof(RASDIALEXTENSIONS));
            public uint dwfOptions;
            public int hwndParent;
            public int reserved;
            public int reserved1;
            public RASEAPINFO RasEapInfo = new RASEAPINFO();
        }

        /// <summary>
        /// Pack = 4 aligns fields on 4-byte boundaries. There is no constructor to set dwSize, so
        /// code filling an array must set it on element 0, as RasEnumConnections does.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 4)]
        public struct RASCONN
        {
            public uint dwSize;
            public IntPtr hrasconn;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxEntryName + 1))]
            public string szEntryName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxDeviceType + 1))]
            public string szDeviceType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxDeviceName + 1))]
            public string szDeviceName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szPhonebook;

            public uint dwSubEntry;
            public GUID guidEntry;
            public uint dwFlags;
            public LUID luid;
        }

        /// <summary>
        /// Snapshot filled by RasGetConnectStatus: rasconnstate holds a RASCONNSTATE value, and
        /// dwError is non-zero when the connection failed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class RASCONNSTATUS
        {
            public readonly int dwSize = Marshal.SizeOf(typeof(RASCONNSTATUS));
            public RASCONNSTATE rasconnstate;
            public int dwError;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxDeviceType + 1))]
            public string szDeviceType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxDeviceName + 1))]
            public string szDeviceName;
        }

        /// <summary>
        /// Dial target and credentials. The ByValTStr fields are fixed inline buffers, so a longer
        /// string is cut to the buffer length minus one for the terminator; szDomain, for example,
        /// keeps 15 characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class RASDIALPARAMS
        {
            public int dwSize = Marshal.SizeOf(typeof(RASDIALPARAMS));

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxEntryName + 1))]
            public string szEntryName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxPhoneNumber + 1))]
            public string szPhoneNumber;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxCallbackNumber + 1))]
            public string szCallbackNumber;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (UNLEN + 1))]
            public string szUserName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (PWLEN + 1))]
            public string szPassword;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (DNLEN + 1))]
            public string szDomain;

            public UInt32 dwSubEntry;
            public Int32 dwCallbackId;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class RASIPADDR
        {
            public byte a;
            public byte b;
            public byte c;
            public byte d;
        }

        /// <summary>
        /// Full entry layout passed to RasSetEntryProperties. The caller must set dwSize to the
        /// marshaled size before use, and the fields must keep this order because the marshaler
        /// copies them sequentially.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct RASENTRY
        {
            public int dwSize;
            public uint dwfOptions;
            public int dwCountryID;
            public int dwCountryCode;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxAreaCode + 1))]
            public string szAreaCode;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxPhoneNumber + 1))]
            public string szLocalPhoneNumber;

            public int dwAlternateOffset;
            public RASIPADDR ipaddr;
            public RASIPADDR ipaddrDns;
            public RASIPADDR ipaddrDnsAlt;
            public RASIPADDR ipaddrWins;
            public RASIPADDR ipaddrWinsAlt;
            public int dwFrameSize;
            public int dwfNetProtocols;
            public int dwFramingProtocol;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szScript;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szAutodialDll;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szAutodialFunc;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxDeviceType + 1))]
            public string szDeviceType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxDeviceName + 1))]
            public string szDeviceName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxPadType + 1))]
            public string szX25PadType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxX25Address + 1))]
            public string szX25Address;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxFacilities + 1))]
            public string szX25Facilities;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxUserData + 1))]
            public string szX25UserData;

            public int dwChannels;
            public int dwReserved1;
            public int dwReserved2;
            public int dwSubEntries;
            public int dwDialMode;
            public int dwDialExtraPercent;
            public int dwDialExtraSampleSeconds;
            public int dwHangUpExtraPercent;
            public int dwHangUpExtraSampleSeconds;
            public int dwIdleDisconnectSeconds;
            public int dwType;
            public int dwEncryptionType;
            public int dwCustomAuthKey;
            public GUID guidId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szCustomDialDll;

            public int dwVpnStrategy;
            public uint dwfOptions2;
            public uint dwfOptions3;

            /// <summary>
            /// Uses RAS_MaxDnsSuffix without the + 1 most fields add, so this buffer holds 256
            /// characters including the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDnsSuffix)]
            public string szDnsSuffix;

            public int dwTcpWindowSize;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szPrerequisitePbk;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxEntryName + 1))]
            public string szPrerequisiteEntry;

            public int dwRedialCount;
            public int dwRedialPause;
        }

        /// <summary>
        /// Device record filled by RasEnumDevices. Only the first array element needs dwSize, set
        /// by that wrapper.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct RASDEVINFO
        {
            public Int32 dwSize;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxDeviceType + 1))]
            public string szDeviceType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxDeviceName + 1))]
            public string szDeviceName;
        }

        /// <summary>
        /// Entry record filled by RasEnumEntries. IsExistEntry sets dwSize on every element before
        /// the filling call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct RasEntryName
        {
            public int dwSize;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (RAS_MaxEntryName + 1))]
            public string szEntryName;

            public int dwFlags;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = (MAX_PATH + 1))]
            public string szPhonebookPath;
        }

        /// <summary>
        /// State of RasAPI dll.
        /// </summary>
        public enum RASCONNSTATE : int
        {
            /// <summary>
            /// Values count up from 0 to RASCS_SubEntryDisconnected = 23. The next group restarts
            /// at 0x1000, so RASCS_RetryAuthentication is 0x1001 and RASCS_Disconnected is 0x2001.
            /// </summary>
            RASCS_OpenPort = 0,
            RASCS_PortOpened,

            RASCS_ConnectDevice,
            RASCS_DeviceConnected,
            RASCS_AllDevicesConnected,
            RASCS_Authenticate,
            RASCS_AuthNotify,

            RASCS_AuthRetry,
            RASCS_AuthCallback,
            RASCS_AuthChangePassword,
            RASCS_AuthProject,
            RASCS_AuthLinkSpeed,
            RASCS_AuthAck,
            RASCS_ReAuthenticate,
            RASCS_Authenticated,

            RASCS_PrepareForCallback,
            RASCS_WaitForModemReset,
            RASCS_WaitForCallback,
            RASCS_Projected,

            RASCS_StartAuthentication,
            RASCS_CallbackComplete,
            RASCS_LogonNetwork,

            RASCS_SubEntryConnected,
            RASCS_SubEntryDisconnected,

            RASCS_Interactive = 0x1000,
            RASCS_RetryAuthentication,
            RASCS_CallbackSetByCaller,
            RASCS_PasswordExpired,
            RASCS_InvokeEapUI,
            RASCS_Connected = 0x2000,
            RASCS_Disconnected,
            /// <summary>
            /// RASCS_PAUSED has the same value as RASCS_Interactive (0x1000), and RASCS_DONE the
            /// same as RASCS_Connected (0x2000), so one state value matches both names and ToString
            /// may print either.
            /// </summary>
            RASCS_PAUSED = 0x1000,
            RASCS_DONE = 8192
        }
    }
}
