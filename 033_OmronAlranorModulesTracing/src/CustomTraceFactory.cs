using System;
using System.Runtime.InteropServices;

namespace Omron.Alranor.Modules.Tracing
{
    /// <summary>
    /// CustomTraceFactory Class
    /// </summary>
    [Guid("73E4415A-6D6B-4680-8C34-4B07C905BF05")]
    [ClassInterface(ClassInterfaceType.None)]
    public class CustomTraceFactory : ICustomTraceFactory
    {
        /// <summary>
        /// CustomTraceFactory initializer
        /// </summary>
        public CustomTraceFactory()
        {
        }

        /// <summary>
        /// Create CustomTraceSource instance
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>CustomTraceSource object</returns>
        public ICustomTraceSource CreateInstance(string name)
        {
            // The source is created without loading any configuration; callers must call
            // LoadConfig before any listener exists.
            return new CustomTraceSource(name);
        }
    }
}
