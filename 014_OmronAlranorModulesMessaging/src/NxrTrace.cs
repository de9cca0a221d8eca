/*
 * Lazily creates one shared trace source for the NXR messaging classes the first time TraceSource
 * is read, under a lock. If the source's configured level is Off, its Default listener is removed
 * and settings are loaded from a machine-level path before the source is returned. DataLength
 * exposes a fixed size of 1024.
 */
using System;

namespace Omron.Alranor.Modules.Messaging
{
    /// <summary>
    /// Nxr trace class
    /// </summary>
    public class NxrTrace
    {
        #region Fields

        /// <summary>
        /// Set only after the source is built and configured, so an exception in LoadConfig leaves
        /// it false and the next access builds the source again.
        /// </summary>
        private static bool mInit = false;
        private static Omron.Alranor.Modules.Tracing.CustomTraceSource mNxrTrace;
        private static object mSync = new object();

        // Represent max size , and not reset at singletone.
        private static int mDataLength = 1024;

        #endregion

        #region Properties

        /// <summary>
        /// TraceSource instance
        /// </summary>
        public static Omron.Alranor.Modules.Tracing.CustomTraceSource TraceSource
        {
            get
            {
                // Every read takes the lock in Initialize, even after setup is finished.
                Initialize();
                return mNxrTrace;
            }
        }

        /// <summary>
        /// Length of expose DataBytes.
        /// </summary>
        public static int DataLength
        {
            // mDataLength is never assigned anywhere in this class, so this is always 1024.
            get { return NxrTrace.mDataLength; }
        }

        #endregion

        #region method

        /// --------------------------------------------------------------------
        /// <summary>
        /// Initialize Tracing.
        /// </summary>
        /// --------------------------------------------------------------------
        private static void Initialize()
        {
            lock (mSync)
            {
                if (mInit != true)
                {
                    mNxrTrace = new Omron.Alranor.Modules.Tracing.CustomTraceSource(
                                        "Omron.Alranor.Modules.Messaging.NxrCouplerMessaging");
                    if (mNxrTrace.SourceLevels == System.Diagnostics.SourceLevels.Off)
                    {
                        mNxrTrace.Listeners.Remove("Default");                                              // Remove before Throw if not Connect
                        // GetEnvironmentVariable returns null when the machine variable is
                        // missing, and null concatenates as an empty string, which leaves just
                        // "Tracing\NXR".
                        string cTracePath = System.Environment.GetEnvironmentVariable("HKLM_Software_Omron", System.EnvironmentVariableTarget.Machine)
                                                                + @"Tracing\NXR";
                        mNxrTrace.LoadConfig(cTracePath);
                    }

                    mInit = true;
                }
            }
        }

        #endregion
    }
}
