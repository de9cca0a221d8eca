using System;

namespace Omron.Alranor.Modules.Messaging
{
    /// <summary>
    /// Settings shared by the connections.
    /// </summary>
    public static class ConnectionSystem
    {
        /// <summary>
        /// HKLM key path under which each connection kind keeps its settings (HTTP, Nxr):
        /// "Messaging" below %HKLM_Software_Omron%, as the tracing settings are.
        /// </summary>
        public static string RootKeyPath
        {
            get
            {
                return Environment.GetEnvironmentVariable("HKLM_Software_Omron", EnvironmentVariableTarget.Machine) + "Messaging";
            }
        }
    }
}
