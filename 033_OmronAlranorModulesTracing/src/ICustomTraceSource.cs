using System;
using System.Runtime.InteropServices;

namespace Omron.Alranor.Modules.Tracing
{
    /// <summary>
    /// Custom Trace Source interface
    /// </summary>
    [Guid("6FBC89B8-74D8-4b08-B375-138CA5B08369")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICustomTraceSource
    {
        /// <summary>
        /// Trace error message
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="id">Trace Code</param>
        void TraceError(string message, int id);

        /// <summary>
        /// Trace error message
        /// </summary>
        /// <param name="message">Message</param>
        void TraceError(string message);

        /// <summary>
        /// Trace warning message
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="id">Trace Code</param>
        void TraceWarning(string message, int id);

        /// <summary>
        /// Trace warning message
        /// </summary>
        /// <param name="message">Message</param>
        void TraceWarning(string message);

        /// <summary>
        /// Trace information message
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="id">Trace Code</param>
        void TraceInformation(string message, int id);

        /// <summary>
        /// Trace information message
        /// </summary>
        /// <param name="message">Message</param>
        void TraceInformation(string message);

        /// <summary>
        /// Trace verbose message
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="id">Trace Code</param>
        void Trace(string message, int id);

        /// <summary>
        /// Trace verbose message
        /// </summary>
        /// <param name="message">Message</param>
        void Trace(string message);

        /// <summary>
        /// Load trace listeners configuration from HKLM
        /// </summary>
        /// <param name="path">key path</param>
        void LoadConfig(string path);
    }
}
