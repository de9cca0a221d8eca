/*
 * Carries trace event context in a form WCF can serialize, and extends the Visual Basic file log
 * listener so each line starts with the local time. EventCache copies four TraceEventCache values
 * into data-contract members; WcfTraceListener builds one for each message it sends.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Omron.Alranor.Modules.Tracing
{
    /// <summary>
    /// WCF Trace Eventcache Class
    /// </summary>
    [DataContract]
    public class EventCache
    {
        private DateTime mDateTime;
        private int      mProcessId;
        private string   mThreadId;
        private long     mTimestamp;

        /// <summary>
        /// EventCache initializer
        /// </summary>
        /// <param name="eventCache">
        /// <see cref="System.Diagnostics.TraceEventCache"/>
        /// </param>
        public EventCache(TraceEventCache eventCache)
        {
            // Reading the values here fixes them at construction time; the cache passed in must
            // not be null.
            mDateTime = eventCache.DateTime;
            mProcessId = eventCache.ProcessId;
            mThreadId = eventCache.ThreadId;
            mTimestamp = eventCache.Timestamp;
        }

        #region Property

        /// <summary>
        /// DateTime 
        /// </summary>
        [DataMember]
        public DateTime DateTime
        {
            get { return mDateTime; }
            set { mDateTime = value; }
        }

        /// <summary>
        /// Process ID
        /// </summary>
        [DataMember]
        public int ProcessId
        {
            get { return mProcessId; }
            set { mProcessId = value; }
        }

        /// <summary>
        /// Thread ID
        /// </summary>
        [DataMember]
        public string ThreadId
        {
            get { return mThreadId; }
            set { mThreadId = value; }
        }

        /// <summary>
        /// Timestamp
        /// </summary>
        [DataMember]
        public long Timestamp
        {
            get { return mTimestamp; }
            set { mTimestamp = value; }
        }

        #endregion
    }

    /// <summary>
    /// Only WriteLine is overridden, so text passed to Write reaches the file without a time
    /// prefix.
    /// </summary>
    public class CustomFileLogTraceListener : Microsoft.VisualBasic.Logging.FileLogTraceListener
    {
        public CustomFileLogTraceListener() { }
        public CustomFileLogTraceListener(string name) : base(name) { }

        public override void WriteLine(string message)
        {
            DateTime time = DateTime.Now;
            // Writes the default ToString of the local time (culture dependent, whole seconds), a
            // dot, three-digit milliseconds and a tab before the message: 7 ms becomes ".007".
            base.WriteLine(string.Format("{0}.{1:D3}\t{2}", time.ToString(), time.Millisecond, message));
        }
    }
}
