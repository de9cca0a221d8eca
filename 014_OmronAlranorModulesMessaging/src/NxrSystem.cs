/*
 * Supplies the default request timeout in milliseconds that NxrConnection and NxrResponse use to
 * initialise their fields. The static constructor starts from 2000. When the Nxr subkey under the
 * messaging root exists in HKEY_LOCAL_MACHINE, it uses that key's DefaultTimeout value instead,
 * provided the value is positive. Registry failures inside the try are traced and the built-in
 * default is kept.
 */
using System;
using Microsoft.Win32;

namespace Omron.Alranor.Modules.Messaging
{
    /// --------------------------------------------------------------------
    /// <summary>
    /// Nxr System Class, This class is singleton.
    /// </summary>
    /// --------------------------------------------------------------------
    public static class NxrSystem
    {
        #region const

        /// <summary>
        /// Fallback used when the key or value is missing, unreadable or not positive.
        /// </summary>
        private const Int32 cInitial_DefaultTimeout = 2000;
        
        #endregion

        #region Field

        private static int   mDefaultTimeout;
        private static string mKeyPath;

        #endregion

        #region Properties

        /// --------------------------------------------------------------------
        /// <summary>
        /// Default Timeout
        /// </summary>
        /// --------------------------------------------------------------------
        public static int DefaultTimeout
        {
            get { return mDefaultTimeout; }
        }

        #endregion

        #region Method

        /// --------------------------------------------------------------------
        /// <summary>
        /// Read default values from RegistryKey.
        /// </summary>
        /// --------------------------------------------------------------------
        static NxrSystem()
        {
            mDefaultTimeout = cInitial_DefaultTimeout;
            // The key path is the shared messaging root plus \Nxr.
            mKeyPath = ConnectionSystem.RootKeyPath + @"\Nxr";

            try
            {
                NxrTrace.TraceSource.Trace("NxrSystem() Construct");

                // Opened read-only. A missing key returns null, and the timeout stays 2000.
                RegistryKey regRoot = Registry.LocalMachine.OpenSubKey(mKeyPath, false);
                if (regRoot != null)
                {
                    mDefaultTimeout = GetConfigValue(regRoot, "DefaultTimeout", cInitial_DefaultTimeout);
                    // Closed only after the value has been read, so the handle is released before
                    // tracing.
                    regRoot.Close();
                    NxrTrace.TraceSource.TraceInformation(string.Format("NxrSystem() DefaultTimeout={0}", mDefaultTimeout));
                }
                else
                {
                    NxrTrace.TraceSource.TraceError("NxrSystem() - Cannot open registry");
                }
            }
            catch (Exception ex)
            {
                NxrTrace.TraceSource.TraceError(string.Format("NxrSystem() - Error : {0}", ex.Message));
            }
        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// Get Value from Registry
        /// </summary>
        /// --------------------------------------------------------------------
        /// <param name="regKey">Registry Key</param>
        /// <param name="name">Registry Name</param>
        /// <param name="defaultValue">default Value</param>
        /// --------------------------------------------------------------------
        private static Int32 GetConfigValue(RegistryKey regKey, string name, Int32 defaultValue)
        {
            // A missing value yields defaultValue. A value stored as a non-integer kind fails the
            // unboxing cast with InvalidCastException, which the static constructor's catch logs,
            // leaving 2000.
            Int32 ret = (Int32)regKey.GetValue(name, defaultValue);

            // Check Lower Limit
            if (ret <= 0)
            {
                NxrTrace.TraceSource.TraceInformation(string.Format("NxrSystem() {0}={1}. Invalid Parameter. Reset default value."
                                                                        , name, ret));
                // Zero or negative stored values fall back to the default, so DefaultTimeout is
                // always positive and meets the NxrConnection.Timeout rule.
                ret = defaultValue;
            }

            return ret;
        }

        #endregion
    }
}
