using System.Threading;

namespace Omron.Alranor.Modules.Serial
{
    public abstract partial class SerialConnectionBase
    {
        /// <summary>
        /// Opens the port and starts the response and timeout threads that Close ends.
        /// </summary>
        public virtual void Open()
        {
            Logger.ConnectionTrace.Trace( "[SerialConnectionBase] Open() " + port.PortName );
            port.Open();
            thread = true;
            threadRead = new Thread( OnResponse ) { IsBackground = true };
            threadTimeout = new Thread( OnTimeout ) { IsBackground = true };
            threadRead.Start();
            threadTimeout.Start();
        }
    }
}
