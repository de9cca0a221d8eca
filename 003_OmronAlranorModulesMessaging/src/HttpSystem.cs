using System;
using Omron.Alranor.Modules.Tracing;
using Microsoft.Win32;

namespace Omron.Alranor.Modules.Messaging
{
	/// <summary>
	/// Represents tracing features of HTTP network library.
	/// </summary>
	public class HttpTrace
	{
		/// <summary>
		/// The object for thread synchronization
		/// </summary>
		private static object mSync = new object();
		
		/// <summary>
		/// This variable is true after initialization.
		/// </summary>
		private static bool mInit = false;
		
		/// <summary>
		/// Represents HTTP library tracing features.
		/// </summary>
		public static CustomTraceSource TraceSource
		{
			get
			{
				Initialize();
				return mHttpTrace;
			}
		}
		
		/// <summary>
		/// The value of native object's data length in Debug class.
		/// </summary>
		public static int DataLength
		{
		    get
		    {
		        return mDataLength;
		    }
		}
		
		/// <summary>
		/// Initialize.
		/// </summary>
		private static void Initialize()
		{
			lock (mSync)
			{
				if (!mInit)
				{
					mHttpTrace = new CustomTraceSource("Omron.Alranor.Modules.Messaging.HttpNexMessaging");
					if (mHttpTrace.SourceLevels == System.Diagnostics.SourceLevels.Off)
					{
						mHttpTrace.Listeners.Remove("Default");
						string tracePath = System.Environment.GetEnvironmentVariable("HKLM_Software_Omron", EnvironmentVariableTarget.Machine);
						tracePath = tracePath + @"Tracing\HTTP";
						mHttpTrace.LoadConfig(tracePath);
					}
					mInit = true;
				}
			}
		}

		/// <summary>
		/// Represents HTTP library tracing features.
		/// </summary>
		private static CustomTraceSource mHttpTrace;
		
		/// <summary>
		/// The value of native object's data length in Debug class.
		/// </summary>
		private static int mDataLength = 1024;
    }
    
	/// <summary>
	/// Represents HTTP library setting
	/// </summary>
	public static class HttpSystem
	{
		/// <summary>
		/// Default value of ConnectionLimit
		/// </summary>
		private const int cInitial_ConnectionLimit = 10;

		/// <summary>
		/// Default value of MaxIdleTime
		/// </summary>
		private const int cInitial_MaxIdleTime = 8000;

		/// <summary>
		/// Default value of DefaultTimeout
		/// </summary>
		private const int cInitial_DefaultTimeout = 5000;

		/// <summary>
		/// Default value of EnableConnectCheck
		/// </summary>
		private const int cInitial_EnableConnectCheck = 0;

		/// <summary>
		/// setting value of ConnectionLimit
		/// </summary>
		private static int mConnectionLimit;

		/// <summary>
		/// setting value of MaxIdleTime
		/// </summary>
		private static int mMaxIdleTime;

		/// <summary>
		/// setting value of DefaultTimeout
		/// </summary>
		private static int mDefaultTimeout;

		/// <summary>
		/// setting value of EnableConnectCheck
		/// </summary>
		private static int mEnableConnectCheck;

		/// <summary>
		/// Registry key path of the settings
		/// </summary>
		private static string mKeyPath;

		/// <summary>
		/// Constructor
		/// </summary>
		static HttpSystem()
		{
			mConnectionLimit = cInitial_ConnectionLimit;
			mMaxIdleTime = cInitial_MaxIdleTime;
			mDefaultTimeout = cInitial_DefaultTimeout;
			mEnableConnectCheck = cInitial_EnableConnectCheck;
			mKeyPath = ConnectionSystem.RootKeyPath + @"\HTTP"; 

			try
			{
				HttpTrace.TraceSource.Trace("HttpSystem() Construct");

				using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(mKeyPath, false))

				if (regKey != null)
				{
					// ConnectionLimit
					mConnectionLimit = GetConfigValue(regKey, "ConnectionLimit", cInitial_ConnectionLimit);
					HttpTrace.TraceSource.TraceInformation(string.Format("HttpSystem() ConnectionLimit={0}", mConnectionLimit));

					// MaxIdleTime
					mMaxIdleTime = GetConfigValue(regKey, "MaxIdleTime", cInitial_MaxIdleTime);
					HttpTrace.TraceSource.TraceInformation(string.Format("HttpSystem() MaxIdleTime={0}", mMaxIdleTime));
			
					// DefaultTimeout
					mDefaultTimeout = GetConfigValue(regKey, "DefaultTimeout", cInitial_DefaultTimeout);
					HttpTrace.TraceSource.TraceInformation(string.Format("HttpSystem() DefaultTimeout={0}", mDefaultTimeout));

					// EnableConnectCheck
					mEnableConnectCheck = GetConfigValue(regKey, "EnableConnectCheck", cInitial_EnableConnectCheck);
					HttpTrace.TraceSource.TraceInformation(string.Format("HttpSystem() EnableConnectCheck={0}", mEnableConnectCheck));
				}
				else
				{
					HttpTrace.TraceSource.TraceError("HttpSystem() - Cannot open registry");
				}
			}
			catch (Exception x)
			{
				HttpTrace.TraceSource.TraceError(string.Format("HttpSystem() - Error : {0}", x.Message));
			}

		}

		/// <summary>
		/// Get value from registry
		/// </summary>
		/// <param name="regKey">RegistryKey</param>
		/// <param name="name">name</param>
		/// <param name="defaultValue">defaultValue</param>
		/// <returns>The setting value, or defaultValue when it is not positive</returns>
		private static int GetConfigValue(RegistryKey regKey, string name, int defaultValue)
		{
			int ret = (int)regKey.GetValue(name, defaultValue);
			if (ret <= 0)
			{
				HttpTrace.TraceSource.TraceInformation(string.Format("HttpSystem() {0}={1}. Invalid Parameter. Reset default value.", name, ret));
				ret = defaultValue;
			}
			return ret;
		}

		/// <summary>
		/// Gets or sets the max number of simultaneous connections when using HTTP to non local host.
		/// </summary>
		public static int ConnectionLimit
		{
			get
			{
				return mConnectionLimit;
			}
			set
			{
				HttpTrace.TraceSource.Trace(
					String.Format("HttpSystem.set_ConnectionLimit({0})",value));
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException();
				}
				mConnectionLimit = value;
			}
		}

		/// <summary>
		/// Gets or sets the max time in milliseconds that a connection with non local host is kept alive. 
		/// If a connection has been idle longer than this value, it is closed.
		/// </summary>
		public static int MaxIdleTime
		{
			get
			{
				return mMaxIdleTime;
			}
			set
			{
				HttpTrace.TraceSource.Trace(
					String.Format("HttpSystem.set_ConnectionLeaseTimeout({0})",value));
				if (value <= 0)
				{
					throw new ArgumentOutOfRangeException();
				}
				mMaxIdleTime = value;
			}
		}
		
		/// <summary>
		/// Gets the initial value of Timeout Property of HttpConnection.
		/// </summary>
		public static int DefaultTimeout
		{
			get
			{
				return mDefaultTimeout;
			}
		}

		/// <summary>
		/// Enable/Disable pre-connect check
		/// </summary>
		public static int EnableConnectCheck
		{
			get
			{
				return mEnableConnectCheck;
			}
		}

	}
}
