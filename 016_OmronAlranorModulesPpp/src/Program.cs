/*
 * Runs the PPP Windows service: Main creates the PppService, keeps it in a static field exposed as
 * Program.PppService, and passes it to ServiceBase.Run, which blocks until the service ends.
 */
using System.ServiceProcess;
using System.ServiceModel;
using Omron.Alranor.Modules.Ppp;

namespace Omron.Alranor.Modules.Ppp
{
    static class Program
    {
        static private PppService service;
        static public PppService PppService
        {
            get { return service; }
        }

        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        static void Main()
        {
            service = new PppService();
            ServiceBase.Run(new ServiceBase[] { service });
        }
    }
}
