using System;
using System.Net.Sockets;

namespace Power_Supply_Monitoring_Tool.Model.Communication
{
    /// <summary>
    /// ロギング用ソケット: one TCP connection to a unit (port 502), kept open while logging.
    /// A failed exchange closes it, so the next cycle opens it again.
    /// </summary>
    class LoggingSocket
    {
        private const int socketPortNo = 502;
        // Up to 18 units are read one after another in each cycle, so the waits stay short.
        private const int timeout = 1000;

        private readonly string _ipAddress_;
        private Socket _client_;

        public LoggingSocket(string ip)
        {
            _ipAddress_ = ip;
        }

        /// <summary>
        /// 接続 (if not yet connected); true when connected.
        /// </summary>
        public bool LoggingSocketOpen()
        {
            if (_client_ != null && _client_.Connected)
            {
                return true;
            }
            LoggingSocketClose();
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                client.SendTimeout = timeout;
                client.ReceiveTimeout = timeout;
                IAsyncResult result = client.BeginConnect(_ipAddress_, socketPortNo, null, null);
                if (result.AsyncWaitHandle.WaitOne(timeout, true) && client.Connected)
                {
                    client.EndConnect(result);
                    _client_ = client;
                    return true;
                }
            }
            catch (Exception)
            {
            }
            client.Close();
            return false;
        }

        /// <summary>
        /// 送受信: sends the command and receives one reply, checked as Sockets checks it.
        /// </summary>
        public bool LoggingSendReceive(SendRecvCommand command)
        {
            if (_client_ == null)
            {
                return false;
            }
            try
            {
                byte[] buffer = new byte[1024];
                _client_.Send(command.senddata, command.senddata.Length, SocketFlags.None);
                int received = _client_.Receive(buffer);
                if (received > 0)
                {
                    byte[] data = new byte[received];
                    Array.Copy(buffer, data, received);
                    command.recvdata = data;
                    if (Sockets.CheckResponseCode(data) == Sockets.ErrorCode.Code_OK)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            LoggingSocketClose();
            return false;
        }

        /// <summary>
        /// 切断
        /// </summary>
        public void LoggingSocketClose()
        {
            if (_client_ != null)
            {
                _client_.Close();
                _client_ = null;
            }
        }
    }
}
