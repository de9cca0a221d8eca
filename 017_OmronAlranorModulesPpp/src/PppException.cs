/*
 * Defines the PPP module's exception, pairing the usual message with an ErrorInformation of sub
 * code, detail code and text. The constructors that take a message or inner exception also write a
 * warning to the event-log trace. Serialization writes and reads the four ErrorInfo fields under
 * matching keys, so the error information is restored on deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace Omron.Alranor.Modules.Ppp
{
    [Serializable]
    public class PppException : ApplicationException
    {
        private ErrorInformation error;

        public PppException( uint subCode, uint detail, string message )
            : base( message )
        {
            this.error = new ErrorInformation( subCode, detail, message );
            PppLogger.EventLog.TraceWarning( message );
        }

        public PppException( uint subCode, uint detail, Exception ex )
            : base( ex.Message )
        {
            // The stored text joins the inner exception's message, source and stack trace under
            // bracketed headings, while the base message is just the inner message.
            this.error = new ErrorInformation( subCode, detail, "[Message]\n" + ex.Message + "\n" + "\n" + "[Source]\n" + ex.Source + "\n" + "[\nStackTrace]\n" + ex.StackTrace );
            PppLogger.EventLog.TraceWarning( "[Message]\n" + ex.Message + "\n" + "\n" + "[Source]\n" + ex.Source + "\n" + "[\nStackTrace]\n" + ex.StackTrace );
        }

        public PppException( uint subCode, uint detail, string message, Exception ex )
            : base( message, ex )
        {
            this.error = new ErrorInformation( subCode, detail, message + "\n" + "\n" + "[Message]\n" + ex.Message + "\n" + "\n" + "[Source]\n" + ex.Source + "\n" + "[\nStackTrace]\n" + ex.StackTrace );
            PppLogger.EventLog.TraceWarning( message + "\n" + "\n" + "[Message]\n" + ex.Message + "\n" + "\n" + "[Source]\n" + ex.Source + "\n" + "\n" + "[StackTrace]\n" + ex.StackTrace );
        }

        /// <summary>
        /// Uses the given ErrorInformation as it is and, unlike the other public constructors,
        /// writes nothing to the log.
        /// </summary>
        public PppException( ErrorInformation info )
            : base( info.Message )
        {
            this.error = info;
        }

        protected PppException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
            // MainCode is assigned after construction because the ErrorInformation constructor
            // used takes only sub code, detail and message.
            this.error = new ErrorInformation( info.GetUInt32( "ErrorInfo.SubCode" ), info.GetUInt32( "ErrorInfo.DetailCode" ), info.GetString( "ErrorInfo.Message" ) );
            this.error.MainCode = info.GetUInt32( "ErrorInfo.MainCode" );
        }

        public override void GetObjectData( SerializationInfo info, StreamingContext context )
        {
            base.GetObjectData( info, context );
            info.AddValue( "ErrorInfo.MainCode", this.error.MainCode );
            info.AddValue( "ErrorInfo.SubCode", this.error.SubCode );
            info.AddValue( "ErrorInfo.DetailCode", this.error.DetailCode );
            info.AddValue( "ErrorInfo.Message", this.error.Message );
        }

        [DataMember]
        public ErrorInformation ErrorInfo
        {
            get { return this.error; }
        }
    }
}
