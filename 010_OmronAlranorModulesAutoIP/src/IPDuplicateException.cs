/*
 * Defines an exception whose only constructor requires both a message and an underlying cause.
 */
using System;

namespace Omron.Alranor.Modules.AutoIP
{
    public class IPDuplicateException : Exception
    {
        public IPDuplicateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
