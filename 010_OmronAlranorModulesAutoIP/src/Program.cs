/*
 * Hands a one-element service array holding AutoIpWinService to ServiceBase.Run, so Windows'
 * service control manager starts and stops it.
 */
namespace Omron.Alranor.Modules.AutoIP
{
    using System.ServiceProcess;

    /// <summary>
    /// The Class Program 
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Starting AutoIpWinService SERVICE 
        /// </summary>
        private static void Main()
        {
            ServiceBase[] servicebase;
            servicebase = new ServiceBase[] 
            {
                new AutoIpWinService()
             };
             // Blocks until the service stops, and works only when the service control manager
             // launches the process.
             ServiceBase.Run(servicebase);
        }
    }
}
