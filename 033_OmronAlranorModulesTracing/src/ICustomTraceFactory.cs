using System;
using System.Runtime.InteropServices;

namespace Omron.Alranor.Modules.Tracing
{
    /// <summary>
    /// Custom Trace Factory interface
    /// </summary>
    [Guid("52724C2F-D03D-4f3b-AC86-794138EADF73")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ICustomTraceFactory
    {
        /// <summary>
        /// Create CustomTraceSource instance
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>ICustomTraceSource instance</returns>
        ICustomTraceSource CreateInstance(string name);
    }
}
