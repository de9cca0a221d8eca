/*
 * Exception that pairs a FormatError code with a message, either given directly or taken from a
 * wrapped exception. Unlike SerialException, it writes no trace.
 */
using System;

namespace Omron.Alranor.Modules.Serial
{
    public class SerialFormatException : ApplicationException
    {
        #region コンストラクタ
        public SerialFormatException(FormatError code, string message)
            : base(message)
        {
            this.ErrorCode = code;
        }

        public SerialFormatException(FormatError code, Exception ex)
            : base(ex.Message, ex)
        {
            this.ErrorCode = code;
        }
        #endregion

        #region プロパティ
        public FormatError ErrorCode { get; private set; }
        #endregion
    }
}
