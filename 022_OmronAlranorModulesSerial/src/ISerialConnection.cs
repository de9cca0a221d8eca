/*
 * Contract for a serial link driver. It carries the line settings (port, baud rate, parity, data
 * bits, stop bits), opens and closes the port, and sends a request, reporting the outcome through
 * the given SerialAsyncResult. SerialConnectionBase implements it over System.IO.Ports.SerialPort.
 */
using System.IO.Ports;

namespace Omron.Alranor.Modules.Serial
{
    public interface ISerialConnection
    {
        /// <summary>
        /// ISerialで接続するシリアル通信ドライバの名前(RS-232C，USB等)
        /// </summary>
        string Name{get;}

        bool IsOpen{get;}

        string PortName{get; set;}

        int BaudRate{get; set;}

        Parity Parity{get; set;}

        int DataBits{get; set;}
    
        StopBits StopBits{get; set;}

        void Open();

        /// <summary>
        /// ポートをクローズし、現在のストリームに関連付けられているすべてのリソースを解放します。
        /// </summary>
        void Close();

        /// <summary>
        /// プロトコルに対してリクエストを行います。
        /// レスポンスの返還の要求の有無に関らず、リクエストに必要な情報を <see cref="System.IO.Ports.SerialPort"/> に対して送信します。
        /// </summary>
        /// <param name="args">非同期リクエストの情報</param>
        void Request( SerialAsyncResult args );

        void Dispose();
    }
}
