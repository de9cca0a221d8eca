using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace Omron.Alranor.Modules.Tracing
{
    /// <summary>
    /// WCF Trace Service Interface 
    /// </summary>
    [ServiceContract]
    [ComVisible(false)]
    public interface ITraceService
    {
        /// <summary>
        /// TraceData
        /// </summary>
        /// <param name="eventCache">
        /// <see cref="EventCache"/>
        /// </param>
        /// <param name="source">Source</param>
        /// <param name="eventType">
        /// <see cref="TraceEventType"/>
        /// </param>
        /// <param name="id">Trace code</param>
        /// <param name="data">Trace message</param>
        [ComVisible(false)]
        [OperationContract(IsOneWay=true)]
        void TraceData(EventCache eventCache, string source, TraceEventType eventType, int id, params object[] data);

        /// <summary>
        /// KeepAlive
        /// </summary>
        [ComVisible(false)]
        [OperationContract(IsOneWay = true)]
        void KeepAlive();
    }
}
