using System;
using System.Runtime.InteropServices;

namespace Omron.Alranor.Modules.Ppp
{
	/// <summary>
	/// RAS connection for a PPP connection over a USB device.
	/// </summary>
	public class PppUsbRasConnection : RasConnection
	{
		/// <summary>
		/// Initializes a new instance of the PppUsbRasConnection class.
		/// </summary>
		public PppUsbRasConnection(string Group, string DisplayName)
			: base(CreateRasEntry(DisplayName), CreateRasDialParams(Group, DisplayName))
		{
			// These checks run after the base constructor has already built the entry and dial
			// parameters from the same values; an empty string is rejected as well as null.
			if (Group == null || Group == "") { throw new ArgumentNullException("Group"); }
			if (DisplayName == null || DisplayName == "") { throw new ArgumentNullException("DisplayName"); }
		}



		#region Support
		/// <summary>
		/// Create RAS entories.
		/// </summary>
		private static RasAPI.RASENTRY CreateRasEntry(string DisplayName)
		{
			// The entry is a plain modem dial-up on *99# with CHAP, PPP and TCP/IP only; RAS
			// redial is disabled because the state machine redials by itself.
			RasAPI.RASENTRY rasEntry = new RasAPI.RASENTRY()
			{
				dwSize = Marshal.SizeOf(typeof(RasAPI.RASENTRY)),
				dwfOptions = 0x08000100u,															// RASEO_RequireCHAP | RASEO_ModemLights
				szLocalPhoneNumber = "*99#",														// phone number
				szDeviceType = "modem",																// device type dial in
				szDeviceName = DisplayName,															// Display name
				dwfNetProtocols = 4,																// TCP/IP
				dwFramingProtocol = 1,																// Point-to-Point Protocol (PPP)
				dwType = 1,																			// A standard, dial-up phone line
				dwDialMode = 1,																		// dialing process with single phone number
				dwEncryptionType = 0,																// No encryption
				dwfOptions2 = 4u,																	// RASEO2_DontNegotiateMultilink
				dwRedialCount = 0,																	// 再試行を行わない
				dwRedialPause = 1																	// 再試行は行わないが、念のため設定しておく
			};

			//Return entry
			return rasEntry;
		}

		/// <summary>
		/// Create RAS dial params.
		/// </summary>
		private static RasAPI.RASDIALPARAMS CreateRasDialParams(string Group, string DisplayName)
		{
			RasAPI.RASDIALPARAMS rasDialParams = new RasAPI.RASDIALPARAMS();

			rasDialParams.dwSize = Marshal.SizeOf(typeof(RasAPI.RASDIALPARAMS));
			// In a 64-bit process the size RAS expects for RASDIALPARAMS is 4 bytes larger than
			// the marshaled size, so dwSize is adjusted or the dial call would reject the
			// structure.
			if (IntPtr.Size == 8)
			{
				rasDialParams.dwSize = rasDialParams.dwSize + 4;
			}
			rasDialParams.szPhoneNumber = "*99#";
			// The entry name is "group display", for example "G1 Modem", and it prefixes every log
			// line the states write.
			rasDialParams.szEntryName = Group + " " + DisplayName;
			// Empty credentials are sent; the carrier does the authentication on *99#.
			rasDialParams.szUserName = "";
			rasDialParams.szPassword = "";

			//Return params
			return rasDialParams;

		}
		#endregion

	}


}
