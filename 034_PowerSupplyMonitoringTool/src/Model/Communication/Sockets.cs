/*
 * Low-level transport to the power supply: UDP broadcast exchanges for automatic addressing and
 * one-shot TCP connections for other requests. Each exchange opens a fresh socket, sends one
 * packet, takes one reply and closes. All state is static and shared. That covers the target
 * address used by the TCP calls, the UDP buffers and flag filled by the async callback, and a
 * cancel flag. ForcedEndUdpConnection can set that flag from another thread. A reply counts as
 * success only after passing CheckResponseCode.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;

namespace Power_Supply_Monitoring_Tool.Model.Communication
{
    /// <summary>
    /// ソケット操作
    /// </summary>
    class Sockets
    {
        /// <summary>
        /// 通信結果
        /// </summary>
        public enum ErrorCode
        {
            /// <summary>
            /// Only Code_OK means success; the public wrappers turn the other three into false.
            /// </summary>
            Code_OK,
            Code_TimeOut,
            Code_Error,
            Code_Cancel,
        }

        /// <summary>
        /// IPアドレス保存場所
        /// </summary>
        private static string ipaddr;

        /// <summary>
        /// ポート番号（共通）
        /// </summary>
        private const int socketPortNo = 502;

        /// <summary>
        /// ポート番号（udp 受信）
        /// </summary>
        private const int udpReceivePortNo = 49201;

        /// <summary>
        /// UDP送信用ソケット
        /// </summary>
        private static Socket udpClient;

        /// <summary>
        /// UDP受信データ
        /// </summary>
        private static byte[] retBuffer = new byte[1024];
        /// <summary>
        /// Filled by the pending asynchronous receive; the callback copies only the received length
        /// into retBuffer.
        /// </summary>
        private static byte[] buffer;
        /// <summary>
        /// Set by the callback once retBuffer holds a reply; the polling loop in
        /// SendReceiveUdpExplicit waits on it.
        /// </summary>
        private static bool isRcv;
        /// <summary>
        /// Cleared at the start of each public send and set by ForcedEndUdpConnection. The UDP loop
        /// checks it every 100 ms, and TCP checks it once before connecting.
        /// </summary>
        private static bool isCancel = false;
        public static string deviceIP
        {
            get
            {
                return ipaddr;
            }
            set
            {
                if (value != ipaddr)
                {
                    ipaddr = value;
                }
            }
        }

        /// <summary>
        /// IP保存場所を初期化
        /// </summary>
        public static void SocketInitialization()
        {
            // Resets the shared target to a fixed default that UDP discovery or an explicit
            // address later overwrites.
            ipaddr = "192.168.250.20";
        }

        /// <summary>
        /// UDP送受信
        /// </summary>
        /// <param name="_sendrecv"></param>
        /// <returns></returns>
        public static bool SendReceiveUdp(SendRecvCommand _sendrecv)
        {
            bool ret = false;
            isCancel = false;
            if (SendReceiveUdpExplicit(_sendrecv) == ErrorCode.Code_OK)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// UDP送受信の実態
        /// </summary>
        /// <param name="_sendrecv"></param>
        /// <returns></returns>
        private static ErrorCode SendReceiveUdpExplicit(SendRecvCommand _sendrecv)
        {
            ErrorCode ret = ErrorCode.Code_Error;
            IPEndPoint ep, epReceive;
            //10秒待っても返答なしはタイムアウト扱い
            int socketTimeout = 10000;
            int sleepTime = 0;

            isRcv = false;
            buffer = new byte[1024];
            // A new socket is bound to port 49201 on all local interfaces for each call. If the
            // port is already in use, Bind throws, and the empty catch leaves Code_Error.
            udpClient = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            ep = new IPEndPoint(IPAddress.Broadcast, socketPortNo);
            //返信すべてを受け取る
            epReceive = new IPEndPoint(IPAddress.Any, udpReceivePortNo);
            EndPoint ts = epReceive;

            try
            {
                udpClient.Bind(epReceive);
                udpClient.ReceiveTimeout = socketTimeout;
                udpClient.EnableBroadcast = true;

                // The receive starts before the broadcast is sent, so an immediate reply is not
                // missed. Only the first datagram is taken, because the callback closes the socket
                // after it.
                udpClient.BeginReceiveFrom(buffer, 0, buffer.Length, SocketFlags.None,
                                                ref ts, new AsyncCallback(ReceiveUdpCallBack), udpClient);
                udpClient.SendTo(_sendrecv.senddata, ep);

                // Polls every 100 ms, so the 10000 ms limit allows at most 100 sleeps before
                // Code_TimeOut. A cancel is noticed within one interval.
                while (isRcv == false)
                {
                    if(isCancel == true)
                    {
                        ret = ErrorCode.Code_Cancel;
                        break;
                    }
                    try
                    {
                        if (sleepTime < socketTimeout)
                        {
                            Thread.Sleep(100);
                            sleepTime = sleepTime + 100;
                        }
                        else
                        {
                            ret = ErrorCode.Code_TimeOut;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                        ret = ErrorCode.Code_Error;
                    }
                    // On a reply, recvdata is pointed at the shared retBuffer array. Setting
                    // Code_OK ends the loop, because isRcv is now true.
                    if (isRcv == true)
                    {
                        //受信したデータのレスポンスチェック
                        _sendrecv.recvdata = retBuffer;
                        if (CheckResponseCode(retBuffer) != ErrorCode.Code_OK)
                        {
                            ret = ErrorCode.Code_Error;
                            udpClient.Close();
                            return ret;
                        }
                        ret = ErrorCode.Code_OK;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Closing here also ends a still-pending receive; its callback then fails in
                // EndReceiveFrom and returns without setting isRcv.
                if (udpClient != null)
                {
                    udpClient.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// UDP受信時の受信データ格納
        /// </summary>
        /// <param name="ar"></param>
        private static void ReceiveUdpCallBack(IAsyncResult ar)
        {
            Socket rcvclient = null;

            try
            {
                rcvclient = (Socket)ar.AsyncState;
                EndPoint epSender = new IPEndPoint(IPAddress.Any, udpReceivePortNo);
                int udpCallBackLength = 0;
                // EndReceiveFrom gives the datagram length; copying only that many bytes gives
                // retBuffer the reply's exact size.
                udpCallBackLength = rcvclient.EndReceiveFrom(ar, ref epSender);
                retBuffer = new byte[udpCallBackLength];
                Array.Copy(buffer, retBuffer, udpCallBackLength);
                // Set once retBuffer holds this reply, so the polling loop never reads the
                // previous one.
                isRcv = true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                if (rcvclient != null)
                {
                    rcvclient.Close();
                }
            }
            return;
        }

        /// <summary>
        /// TCP送受信
        /// </summary>
        /// <param name="_commands"></param>
        /// <param name="_isDownload"></param>
        /// <returns></returns>
        public static bool SendReceive(SendRecvCommand _commands, bool _isDownload)
        {
            bool ret = false;
            isCancel = false;

            // ダウンロードの時だけリトライする
            int recheck = 1;
            // Downloads get four attempts with a 1 second timeout each; other requests get one
            // attempt with 5 seconds.
            if(_isDownload == true)
            {
                recheck = 4;
            }

            // With no target address, nothing is sent and false is returned.
            if(!string.IsNullOrEmpty(ipaddr))
            { 

                for (int i = 0; i < recheck; i++)
                {
                    if (SendReceiveExplicit(_commands, ipaddr, _isDownload) == ErrorCode.Code_OK)
                    {
                        ret = true;
                        break;
                    }
                }
            }
    
            return ret;
        }

        /// <summary>
        /// TCP送受信の実態
        /// </summary>
        /// <param name="_commands"></param>
        /// <param name="_settingIP"></param>
        /// <param name="_isDownload"></param>
        /// <returns></returns>
        private static ErrorCode SendReceiveExplicit(SendRecvCommand _commands, string _settingIP, bool _isDownload)
        {
            ErrorCode ret = ErrorCode.Code_Error;
            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(_settingIP), socketPortNo);
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            int socketTimeout = 5000;
            byte[] bytes = new byte[1024];
            byte[] data2 = new byte[1];
            int bytesRec = 0;
            if (_isDownload == true)
            {
                socketTimeout = 1000;
            }
            else
            {
                socketTimeout = 5000;
            }

            try
            {
                client.SendTimeout = socketTimeout;
                client.ReceiveTimeout = socketTimeout;
                if (isCancel == true)
                {
                    ret = ErrorCode.Code_Cancel;
                }
                else
                {
                    // Connects to the shared ipaddr and waits up to the timeout. A connection not
                    // made by then raises SocketException 10060, which is reported as
                    // Code_TimeOut.
                    IAsyncResult result = client.BeginConnect(ipaddr, socketPortNo, null, null);
                    result.AsyncWaitHandle.WaitOne(socketTimeout, true);
                    if (client.Connected)
                    {
                        client.Send(_commands.senddata, _commands.senddata.Length, SocketFlags.None);
                        // One Receive of up to 1024 bytes is taken as the whole reply; zero bytes
                        // leave the result as Code_Error.
                        bytesRec = client.Receive(bytes);
                        if (bytesRec > 0)
                        {
                            data2 = new byte[bytesRec];
                            Array.Copy(bytes, 0, data2, 0, bytesRec);
                            //受信したレスポンスを格納
                            _commands.recvdata = data2;
                            if (CheckResponseCode(data2) != ErrorCode.Code_OK)
                            {
                                ret = ErrorCode.Code_Error;
                                client.Close();
                                return ret;
                            }
                            ret = ErrorCode.Code_OK;
                        }
                    }
                    else
                    {
                        client.Close();
                        throw new SocketException(10060); // 接続タイムアウトエラー
                    }

                }

            }
            catch (SocketException soex)
            {
                if (soex.ErrorCode == 10060)
                {
                    ret = ErrorCode.Code_TimeOut;
                }
                else
                {
                    ret = ErrorCode.Code_Error;
                }
            }
            catch (Exception)
            {
                ret = ErrorCode.Code_Error;
            }
            finally
            {
                if (client != null)
                {
                    client.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// TCP送信時のレスポンス確認
        /// </summary>
        /// <param name="_response">受信データ</param>
        /// <returns></returns>
        public static ErrorCode CheckResponseCode(byte[] _response)
        {
            ErrorCode ret = ErrorCode.Code_Error;

            byte[] lenBytes = new byte[2];
            byte[] resBytes = new byte[1];
            int length = 0;
            // Bytes 4-5 hold the big-endian count of the bytes after them, and byte 7 is the
            // function code. Example: a 12-byte reply with 0x00 0x06 at 4-5 passes, since 12 - 6 =
            // 6; function codes 131, 144 and 134 are then rejected. A reply under 8 bytes makes
            // Array.Copy throw, which both callers end as Code_Error.
            Array.Copy(_response, 4, lenBytes, 0, 2);
            Array.Copy(_response, 7, resBytes, 0, 1);
            int dataLen = _response.Length - 6;
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(lenBytes);
            }
            length = BitConverter.ToInt16(lenBytes, 0);
            if (dataLen == length)
            {
                //機能コードが例外応答の場合はエラー
                //0x10書き込みは0x90
                //0x03読み込みは0x83
                //0x06書き込みは0x86
                if (!(resBytes[0] == 131 || resBytes[0] == 144 || resBytes[0] == 134))
                {
                    ret = ErrorCode.Code_OK;
                }
            }

            return ret;
        }

        /// <summary>
        /// 接続できるかのみ確認
        /// </summary>
        /// <returns></returns>
        public static bool CheckConnect()
        {
            bool ret = false;
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IPEndPoint remoteEp = new IPEndPoint(IPAddress.Parse(ipaddr), socketPortNo);
            try
            {
                // Waits at most 1 second for the connection, then closes it without sending
                // anything.
                IAsyncResult result = client.BeginConnect(ipaddr, socketPortNo, null, null);
                result.AsyncWaitHandle.WaitOne(1000, true);
                if (client.Connected)
                {
                    client.EndConnect(result);
                    ret = true;
                }
                else
                {
                    ret = false;
                    client.Close();
                }
            }
            catch (Exception)
            {
                ret = false;
            }
            finally
            {
                if (client != null)
                {
                    client.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// UDP強制終了
        /// </summary>
        public static void ForcedEndUdpConnection()
        {
            // Stops only the UDP polling loop, or a TCP exchange that has not yet begun
            // connecting. The next SendReceiveUdp or SendReceive clears it again.
            isCancel = true;
        }

    }
}
