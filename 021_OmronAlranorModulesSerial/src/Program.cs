using System;
using System.ServiceProcess;
using System.Threading;
using Omron.Alranor.Modules.Tracing;

namespace Omron.Alranor.Modules.Serial
{
    /// <summary>
    /// The program class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Kept so other code can reach the running service instance through SerialService.
        /// </summary>
        static ServiceMain service = null;

        /// <summary>
        /// Gets the SerialService.
        /// </summary>
        /// <value>The SerialService.</value>
        public static ServiceMain SerialService
        {
            get { return service; }
        }

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            service = new ServiceMain();
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] { service };
            // Registered before Run so exceptions on any thread of the domain are logged.
            Thread.GetDomain().UnhandledException += new UnhandledExceptionEventHandler(UnhandledException);
            ServiceBase.Run(ServicesToRun);
        }

        /// <summary>
        /// Unhandled exception handler.
        /// </summary>
        /// <param name="e">event object maintained Exception object.</param>
        public static void UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only the exception's type decides where it is logged; a null exception object is
            // ignored.
            if (e.ExceptionObject == null) { return; }

            // An exact type match only, so subclasses of ObjectDisposedException go to the event
            // log branch.
            if (e.ExceptionObject.GetType() == typeof(ObjectDisposedException))
            {
                Logger.ConnectionTrace.Trace("[SerialConnectionBase] Close() UnhandledException : " + e.ExceptionObject);
            }
            else
            {
                Logger.EventLogTrace.TraceInformation("[UnhandledException] " + e.ExceptionObject);
            }
        }
    }
}
