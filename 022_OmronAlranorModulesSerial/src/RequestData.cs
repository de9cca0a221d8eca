/*
 * Holds one outgoing frame: its bytes, whether a reply is expected, its sequential ID and extra
 * named parameters. By default the buffer is null, a reply is expected, the ID is -1 and the
 * dictionary is empty.
 */
using System;
using System.Collections.Generic;

namespace Omron.Alranor.Modules.Serial
{
    public class RequestData : IDisposable
    {
        public byte[] Buffer
        {
            get;
            set;
        }
        
        public bool IsNeedResponse
        {
            get;
            set;
        }

        public int SequentialID
        {
            get;
            set;
        }
        
        public Dictionary<string,Object> Parameters
        {
            get;
            set;
        }

        public RequestData()
        {
            Buffer = null;
            IsNeedResponse = true;
            SequentialID = -1;
            Parameters = new Dictionary<string,Object>();
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same Buffer array and Parameters
        /// dictionary. Dispose on either copy nulls only that copy's references.
        /// </summary>
        public RequestData Clone()
        {
            return (RequestData)( this.MemberwiseClone() );
        }

        /// <summary>
        /// アンマネージリソースを開放する
        /// </summary>
        public void Dispose()
        {
            // Dispose only drops references. SerialConnectionBase.Request disposes the frame it
            // gets from GetRequestData once the bytes are written.
            Logger.ConnectionTrace.Trace( "RequestData : Dispose()" );
            Buffer = null;
            Parameters = null;
        }
    }
}
