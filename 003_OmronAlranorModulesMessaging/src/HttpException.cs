using System;
using System.Net;

namespace Omron.Alranor.Modules.Messaging
{
	/// <summary>
	/// HTTP protocol error: the server answered with an error status.
	/// </summary>
	public class HttpException : WebException
	{
		/// <summary>
		/// Contructor
		/// </summary>
		/// <param name="message">Message</param>
		/// <param name="innerException">The WebException of the protocol error</param>
		public HttpException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		/// Returns the text of an HTTP status
		/// </summary>
		/// <param name="statusCode">HTTP status</param>
		/// <returns>"[code name]"</returns>
		public static string GetMessage(HttpStatusCode statusCode)
		{
			return String.Format("[{0} {1}]", (int)statusCode, statusCode);
		}
	}
}
