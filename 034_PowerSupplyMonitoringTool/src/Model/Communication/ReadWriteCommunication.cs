/*
 * Drives the conversations with the power supply above the socket layer. It builds request packets
 * through CreateCommand and hands them either to Sockets or to a per-device LoggingSocket. Sockets
 * sends them as a UDP broadcast or over TCP to the address held in Sockets.deviceIP. The code then
 * strips the reply header and decodes the big-endian fields into DeviceInfo or CommunicationInfo.
 * All entry points are static and share the command builder, the logging socket list and the
 * current device address in Sockets. A one-byte array marks failure: the builders and
 * DataConverter return one, and each step checks Length == 1 before going on. Logging calls
 * PreStartCommunication once, then LoggingSocketCommunication once per cycle, then
 * StopLoggingSocketCommunication.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Threading;

namespace Power_Supply_Monitoring_Tool.Model.Communication
{
    /// <summary>
    /// パワーサプライにアクセスする上位クラス
    /// </summary>
    class ReadWriteCommunication
    {
        /// <summary>
        /// パケット送受信共通長
        /// </summary>
        const int TransactionEntityLength = 2;  // トランザクション識別子（現在は規定値「0」固定）
        const int ProtocolEntityLength = 2;     // プロトコル識別子（現在は規定値「0」固定）
        const int FieldLength = 2;              // フィールド長（送受信データ後続パケット長）
        const int UnitEntityLength = 1;         // ユニット識別子（現在は規定値「0」固定）
        const int FunctionCodeLength = 1;       // ファンクションコード
        /// <summary>
        /// Equals the sum of the five lengths above (2+2+2+1+1). DataConverter skips this plus
        /// FunctionCodeLength, so the data part of a reply starts at byte 9.
        /// </summary>
        const int HeaderLength = 8;             // 送受信データパケットのヘッダ長

        /// <summary>
        /// 接続対象のIPアドレスリスト
        /// ※ロギングで接続するタイミング用
        /// </summary>
        private static List<string> connectIpAddrList = new List<string>();

        /// <summary>
        /// コマンド送受信用
        /// </summary>
        private static CreateCommand createCom = new CreateCommand();
        /// <summary>
        /// Each request method resets this to false at its start and tests it before each send. A
        /// true value makes the method return its failure result without sending.
        /// </summary>
        private static bool isForceEnd = false;

        /// <summary>
        /// ロギング用ソケットリスト
        /// </summary>
        private static List<LoggingSocket> loggingSocketList = new List<LoggingSocket>();

        /// <summary>
        /// 自動IP設定
        /// </summary>
        /// <returns></returns>
        public static bool StartAutoConnection()
        {
            isForceEnd = false;

            // Runs three UDP broadcast exchanges in a fixed order. It announces this host's
            // address, then reads the device's auto-assigned address, then tells the device to
            // switch to it. Each failed step returns false at once, so Sockets.deviceIP changes
            // only when step 2 answers with a usable data part.
            bool ret = false;
            byte[] myIp = new byte[1];
            SendRecvCommand[] sendRecvData = new SendRecvCommand[3];
            sendRecvData[0] = new SendRecvCommand();
            sendRecvData[1] = new SendRecvCommand();
            sendRecvData[2] = new SendRecvCommand();

            try
            {
                //IPv4の169.254.~.~のアドレスがパワーサプライの接続可能なレンジ
                myIp = GetMyIP();
                // GetMyIP returns the one-byte marker when the host has no usable 169.254.x.x
                // address, so only a 4-byte address goes on.
                if (myIp.Length != 4)
                {
                    return ret;
                }
                //1.ホストIPをアナウンスするパケットを送信
                sendRecvData[0].senddata = createCom.CreateWriteIPAddrCommand(myIp);
                if (sendRecvData[0].senddata.Length == 1)
                {
                    return ret;
                }

                if (isForceEnd == true)
                {
                    return ret;
                }

                if (Sockets.SendReceiveUdp(sendRecvData[0]) == false)
                {
                    return ret;
                }
                //2.設定が自動IPかどうか確認するパケットを送信
                sendRecvData[1].senddata = createCom.CreateReadLoggingCommand(ReadLoggingCommandType.AutoIPSetting);
                if (sendRecvData[1].senddata.Length == 1)
                {
                    return ret;
                }
                if (isForceEnd == true)
                {
                    return ret;
                }

                if (Sockets.SendReceiveUdp(sendRecvData[1]) == false)
                {
                    return ret;
                }
                // Drops the 9 header bytes; the remaining bytes are taken as the device's address.
                byte[] ipaData = DataConverter(sendRecvData[1].recvdata);
                if (ipaData.Length == 1)
                {
                    return ret;
                }
                Sockets.deviceIP = IpAddrConverter(ipaData);
                //3.自動IP設定した機器に対して自IPアドレス受信指示を送信
                sendRecvData[2].senddata = createCom.CreateWriteActOrderCommand(WriteActOrderCommandType.SwitchAutoIP);
                if (sendRecvData[2].senddata.Length == 1)
                {
                    return ret;
                }
                if (isForceEnd == true)
                {
                    return ret;
                }

                if (Sockets.SendReceiveUdp(sendRecvData[2]) == false)
                {
                    return ret;
                }
                ret = true;  
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 機器情報取得
        /// </summary>
        /// <returns></returns>
        public static DeviceInfo ReadDeviceInfo(string ipAddr = "")
        {
            isForceEnd = false;
            byte[] recvData;
            SendRecvCommand sendRecvData = new SendRecvCommand();
            // Any failure returns null. That includes a data part shorter than the 32 bytes parsed
            // below, because Array.Copy then throws into the catch.
            DeviceInfo devInfo = new DeviceInfo();
            byte[] shDat = new byte[2];
            byte[] loDat = new byte[4];
            byte[] macDat = new byte[6];
            int recvIndex = 0;

            try
            {
                // An empty argument keeps the address Sockets already holds. A non-empty one
                // replaces it for this call and for every later TCP call.
                if (ipAddr != "")
                {
                    Sockets.deviceIP = ipAddr;
                }
                sendRecvData.senddata = createCom.CreateReadLoggingCommand(ReadLoggingCommandType.ProductCode);
                if (sendRecvData.senddata.Length == 1)
                {
                    devInfo = null;
                    return devInfo;
                }
                if (isForceEnd == true)
                {
                    devInfo = null;
                    return devInfo;
                }

                // Reads get one attempt with a 5 second timeout and no retry.
                if (Sockets.SendReceive(sendRecvData, false) == false)
                {
                    devInfo = null;
                    return devInfo;
                }
                recvData = DataConverter(sendRecvData.recvdata);
                if (recvData.Length == 1)
                {
                    devInfo = null;
                    return devInfo;
                }
                //解析
                Array.Copy(recvData, recvIndex, shDat, 0, 2);
                devInfo.powerCode = ResponseAnalysisForPowerCode(shDat);
                recvIndex += 2;
                Array.Copy(recvData, recvIndex, shDat, 0, 2);
                devInfo.majorVersion = ResponseAnalysisForMajorVersion(shDat);
                recvIndex += 2;
                Array.Copy(recvData, recvIndex, shDat, 0, 2);
                devInfo.minorVersion = ResponseAnalysisForMinorVersion(shDat);
                recvIndex += 2;
                Array.Copy(recvData, recvIndex, loDat, 0, 4);
                devInfo.serialNo = ResponseAnalysisForSerialNo(loDat);
                recvIndex += 4;
                //機能フラグ等は読み飛ばす
                recvIndex += 16;
                Array.Copy(recvData, recvIndex, macDat, 0, 6);
                devInfo.macAddress = ResponseAnalysisForMacAddress(macDat);
                recvIndex += 6;
            }
            catch (Exception)
            {
                devInfo = null;
            }
            return devInfo;
        }

        /// <summary>
        /// IP設定書き込み
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public static bool WriteIPSetting(BasicSettingInformation config)
        {
            bool ret = false;

            isForceEnd = false;


            SendRecvCommand sendRecvData = new SendRecvCommand();

            try
            {
                // The true flag below gives up to four attempts, each with a 1 second timeout.
                // Sending stops at the first reply that passes CheckResponseCode.
                sendRecvData.senddata = createCom.CreateWriteIPSettingCommand(config);
                if (sendRecvData.senddata.Length == 1)
                {
                    return ret;
                }
                if (isForceEnd == true)
                {
                    return ret;
                }

                // 書き込み時はリトライあり
                if (Sockets.SendReceive(sendRecvData, true) == false)
                {
                    return ret;
                }
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// パワーサプライへリセット送信
        /// </summary>
        /// <returns></returns>
        public static bool SendReset()
        {
            bool ret = false;
            // The mode-change check must succeed before the soft reset is sent. Each uses one TCP
            // attempt with a 5 second timeout.
            SendRecvCommand[] sendRecvData = new SendRecvCommand[2];
            sendRecvData[0] = new SendRecvCommand();
            sendRecvData[1] = new SendRecvCommand();

            try
            {
                //1.運転モード変更チェックコマンド
                sendRecvData[0].senddata = createCom.CreateWriteActOrderCommand(WriteActOrderCommandType.CheckModeChange);
                if (sendRecvData[0].senddata.Length == 1)
                {
                    return ret;
                }
                if (Sockets.SendReceive(sendRecvData[0], false) == false)
                {
                    return ret;
                }
                //2.ソフトリセット
                sendRecvData[1].senddata = createCom.CreateWriteActOrderCommand(WriteActOrderCommandType.SoftReset);
                if (sendRecvData[1].senddata.Length == 1)
                {
                    return ret;
                }
                if (Sockets.SendReceive(sendRecvData[1], false) == false)
                {
                    return ret;
                }
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }
            //リセット完了を待つ
            Thread.Sleep(5000);

            // Reached only after the 5 second wait, which runs whether the sequence succeeded or
            // not, so the caller's thread always blocks that long.
            return ret;
        }


        /// <summary>
        /// IPアドレス取得
        /// </summary>
        /// <returns></returns>
        public static byte[] GetMyIP()
        {
            // Holds the one-byte failure marker unless the host has a matching IPv4 address.
            byte[] ipaddr = new byte[1];
            try
            {
                // Takes the first IPv4 address of the local host name that begins with 169.254.
                // IPv6 addresses are skipped.
                foreach (IPAddress add in Dns.GetHostAddresses(Dns.GetHostName()))
                {
                    if (add.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        string ip = add.ToString();
                        if (ip.StartsWith("169.254."))
                        {
                            ipaddr = add.GetAddressBytes();
                            break;
                        }
                    }
                }
                if (ipaddr.Length == 1 || ipaddr[ipaddr.Length - 1] == 0 || ipaddr[ipaddr.Length - 1] == 255)
                {
                    ipaddr = new byte[1];
                }
            }
            catch (Exception)
            {
                // Name resolution errors give the failure marker as well.
                ipaddr = new byte[1];
            }

            return ipaddr;
        }

        /// <summary>
        /// データ部のみを切り出す
        /// </summary>
        /// <param name="_response"></param>
        /// <returns></returns>
        private static byte[] DataConverter(byte[] _response)
        {
            //ヘッダ部とファンクションコードの後ろがデータ部
            byte[] ret = new byte[1];
            int dataLength = 0;

            try
            {
                // Example: a 20-byte reply gives 20 - 8 - 1 = 11 data bytes copied from offset 9.
                // A reply of 9 bytes or fewer gives the one-byte marker. A null reply throws into
                // the catch and also gives the marker.
                dataLength = _response.Length - HeaderLength - FunctionCodeLength;
                if (dataLength <= 0)
                {
                    return new byte[1];
                }
                ret = new byte[dataLength];
                Array.Copy(_response, HeaderLength + FunctionCodeLength, ret, 0, dataLength);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                ret = new byte[1];
            }

            return ret;
        }

        /// <summary>
        /// 自動IP取得値を文字列に変換
        /// </summary>
        /// <param name="_ipAddr"></param>
        /// <returns></returns>
        private static string IpAddrConverter(byte[] _ipAddr)
        {
            string ret = "";

            // Joins every byte with dots whatever the count; an empty array gives an empty string.
            for (int i = 0; i < _ipAddr.Length; i++)
            {
                if (i != 0)
                {
                    ret += ".";
                }
                ret += _ipAddr[i];
            }

            return ret;
        }

        /// <summary>
        /// 機器情報（電源種別）
        /// </summary>
        /// <param name="_responseData"></param>
        /// <returns></returns>
        public static int ResponseAnalysisForPowerCode(byte[] _responseData)
        {
            // Decodes a big-endian signed 16-bit value, e.g. {0x01,0x2C} gives 300 and {0xFF,0xFF}
            // gives -1. On little-endian hosts it reverses the caller's array in place. It expects
            // exactly two bytes, because the whole array is reversed before the first two are
            // read.
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(_responseData);
            }
            int ret = BitConverter.ToInt16(_responseData, 0);

            return ret;
        }

        /// <summary>
        /// 機器情報（メジャーバージョン）
        /// </summary>
        /// <param name="_responseData"></param>
        /// <returns></returns>
        public static int ResponseAnalysisForMajorVersion(byte[] _responseData)
        {
            // Same in-place, big-endian signed 16-bit decoding as ResponseAnalysisForPowerCode.
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(_responseData);
            }
            int ret = BitConverter.ToInt16(_responseData, 0);

            return ret;
        }

        /// <summary>
        /// 機器情報（マイナーバージョン）
        /// </summary>
        /// <param name="_responseData"></param>
        /// <returns></returns>
        public static int ResponseAnalysisForMinorVersion(byte[] _responseData)
        {
            // Same in-place, big-endian signed 16-bit decoding as ResponseAnalysisForPowerCode.
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(_responseData);
            }
            int ret = BitConverter.ToInt16(_responseData, 0);

            return ret;
        }

        /// <summary>
        /// 機器情報（シリアル番号）
        /// </summary>
        /// <param name="_responseData"></param>
        /// <returns></returns>
        public static long ResponseAnalysisForSerialNo(byte[] _responseData)
        {
            // Reverses all four bytes in place on little-endian hosts. The long return keeps the
            // full unsigned range, so {0xFF,0xFF,0xFF,0xFF} gives 4294967295, not -1.
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(_responseData);
            }
            // Read as unsigned 32-bit.
            long ret = BitConverter.ToUInt32(_responseData, 0);

            return ret;
        }

        /// <summary>
        /// 機器情報（Mac）
        /// </summary>
        /// <param name="_responseData"></param>
        /// <returns></returns>
        public static string ResponseAnalysisForMacAddress(byte[] _responseData)
        {
            // Gives uppercase hex pairs with the separators removed, e.g.
            // {0x00,0x1B,0x2C,0x3D,0x4E,0x5F} gives "001B2C3D4E5F". Byte order is left as
            // received.
            string ret = BitConverter.ToString(_responseData).Replace("-", "");

            return ret;
        }

        /// <summary>
        /// 稼働情報
        /// </summary>
        /// <param name="_responseData"></param>
        /// <returns></returns>
        public static CommunicationInfo ResponseAnalysisForCommunicateInfo(byte[] _responseData)
        {
            // Parses a 20-byte data part, all big-endian and signed. The status word is at 0, then
            // five 16-bit values at 2 to 11, then two 32-bit times at 12 and 16. A shorter array
            // throws from Array.Copy, and this method does not catch it.
            CommunicationInfo ret = new CommunicationInfo();
            byte[] shDat = new byte[2];
            byte[] loDat = new byte[4];
            int recvIndex = 0;
            int shVal = 0;
            int loVal = 0;

            //●寿命算出停止 (Bit1)
            //●電流検出部異常 (Bit2)
            //●内部電圧測定異常 (Bit3)
            //●内部発熱異常 (Bit4)

            shVal = 0;
            Array.Copy(_responseData, recvIndex, shDat, 0, 2);
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(shDat);
            }
            shVal = BitConverter.ToInt16(shDat, 0);
            // The raw status word is kept whole, so bit 0 and bits above 4 are reachable only
            // through powerStatus. Example: 0x001A sets bits 1, 3 and 4. That gives life
            // calculation disabled, voltage measurement error and overheating error.
            ret.powerStatus = shVal;
            if ((shVal & 0x02) == 0x02)
            {
                ret.isCalcRemainingLifeDisable = true;
            }
            if ((shVal & 0x04) == 0x04)
            {
                ret.isCurrentMeasurementError = true;
            }
            if ((shVal & 0x08) == 0x08)
            {
                ret.isVoltageMeasurementError = true;
            }
            if ((shVal & 0x010) == 0x010)
            {
                ret.isOverHeatingError = true;
            }

            recvIndex += 2;
            Array.Copy(_responseData, recvIndex, shDat, 0, 2);
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(shDat);
            }
            shVal = BitConverter.ToInt16(shDat, 0);
            ret.voltage = shVal;
            recvIndex += 2;
            Array.Copy(_responseData, recvIndex, shDat, 0, 2);
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(shDat);
            }
            shVal = BitConverter.ToInt16(shDat, 0);
            ret.current = shVal;
            recvIndex += 2;
            Array.Copy(_responseData, recvIndex, shDat, 0, 2);
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(shDat);
            }
            shVal = BitConverter.ToInt16(shDat, 0);
            ret.peakholdCurrent = shVal;

            recvIndex += 2;
            Array.Copy(_responseData, recvIndex, shDat, 0, 2);
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(shDat);
            }
            shVal = BitConverter.ToInt16(shDat, 0);
            ret.remainingLifeTime = shVal;
            recvIndex += 2;
            Array.Copy(_responseData, recvIndex, shDat, 0, 2);
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(shDat);
            }
            shVal = BitConverter.ToInt16(shDat, 0);
            ret.remainingLifeRatio = shVal;
            recvIndex += 2;
            Array.Copy(_responseData, recvIndex, loDat, 0, 4);
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(loDat);
            }
            // Read as signed 32-bit, so values from 0x80000000 upward come out negative.
            loVal = BitConverter.ToInt32(loDat, 0);
            ret.integrationOperationTime = loVal;
            recvIndex += 4;
            Array.Copy(_responseData, recvIndex, loDat, 0, 4);
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(loDat);
            }
            loVal = BitConverter.ToInt32(loDat, 0);
            ret.continuingOperationTime = loVal;
            recvIndex += 4;

            return ret;
        }

        /// <summary>
        /// 内蔵温度
        /// </summary>
        /// <param name="_responseData"></param>
        /// <returns></returns>
        public static int ResponseAnalysisForInternalTemp(byte[] _responseData)
        {
            byte[] shDat = new byte[2];

            // Copies into its own buffer before reversing, so the caller's array is left
            // untouched. The value is signed, so {0xFF,0xF6} gives -10.
            Array.Copy(_responseData, 0, shDat, 0, 2);
            if (BitConverter.IsLittleEndian == true)
            {
                Array.Reverse(shDat);
            }
            int ret = BitConverter.ToInt16(shDat, 0);

            return ret;
        }


        /// <summary>
        /// 接続できるか確認
        /// </summary>
        /// <param name="checkIp"></param>
        /// <returns></returns>
        public static bool CheckConnection(string checkIp)
        {
            // Sets the shared device address before testing, so later TCP calls target checkIp
            // even when this test fails.
            Sockets.deviceIP = checkIp;
            return Sockets.CheckConnect();
        }


        /// <summary>
        /// 機器からロギング情報を取得
        /// </summary>
        /// <returns></returns>
        public static CommunicationInfo ReadLoggingInfo(LoggingSocket client)
        {
            isForceEnd = false;
            byte[] recvData;
            SendRecvCommand sendRecvData = new SendRecvCommand();
            // Sends two requests in order on the caller's LoggingSocket: operating information,
            // then internal temperature. Any failure sets isComError and returns what has been
            // gathered so far.
            CommunicationInfo commInfo = new CommunicationInfo();
            int internalTemp = 0;

            try
            {
                sendRecvData.senddata = createCom.CreateReadLoggingCommand(ReadLoggingCommandType.LoggingInfo);
                if (sendRecvData.senddata.Length == 1)
                {
                    commInfo.isComError = true;
                    return commInfo;
                }
                if (isForceEnd == true)
                {
                    commInfo.isComError = true;
                    return commInfo;
                }

                if (client.LoggingSendReceive(sendRecvData) == false)
                {
                    commInfo.isComError = true;
                    return commInfo;
                }
                recvData = DataConverter(sendRecvData.recvdata);
                if (recvData.Length == 1)
                {
                    commInfo.isComError = true;
                    return commInfo;
                }
                //稼働情報
                commInfo = ResponseAnalysisForCommunicateInfo(recvData);

                //内蔵温度
                sendRecvData.senddata = createCom.CreateReadLoggingCommand(ReadLoggingCommandType.InternalTemperature);
                if (sendRecvData.senddata.Length == 1)
                {
                    commInfo.isComError = true;
                    return commInfo;
                }
                if (isForceEnd == true)
                {
                    commInfo.isComError = true;
                    return commInfo;
                }

                // A failure from here on returns the operating values already parsed, marked with
                // isComError.
                if (client.LoggingSendReceive(sendRecvData) == false)
                {
                    commInfo.isComError = true;
                    return commInfo;
                }
                recvData = DataConverter(sendRecvData.recvdata);
                if (recvData.Length == 1)
                {
                    commInfo.isComError = true;
                    return commInfo;
                }
                internalTemp = ResponseAnalysisForInternalTemp(recvData);
                commInfo.internalTemperature = internalTemp;

            }
            catch (Exception)
            {
                commInfo.isComError = true;
            }
           

            return commInfo;
        }


        /// <summary>
        /// ロギング準備
        /// </summary>
        /// <param name="_ipAddrList"></param>
        public static void PreStartCommunication(List<string> _ipAddrList)
        {
            LoggingSocket loggingSocket;
            DeviceInfo devInfo = new DeviceInfo();
            List<DeviceInfo> devInfoList = new List<DeviceInfo>();

            // Keeps a reference to the caller's list rather than a copy, and drops the sockets of
            // any earlier run from the list.
            connectIpAddrList = _ipAddrList;
            loggingSocketList.Clear();

            //ロギング準備
            foreach (string ipaddr in connectIpAddrList)
            {
                // Creates one LoggingSocket per address, in list order; LoggingSocketCommunication
                // returns its results in this same order.
                loggingSocket = new LoggingSocket(ipaddr);
                loggingSocketList.Add(loggingSocket);
            }

            for (int i = 0; i < connectIpAddrList.Count; i++)
            {
                // Each call points Sockets.deviceIP at this address, so after the loop it holds
                // the last address in the list.
                devInfo = ReadDeviceInfo(connectIpAddrList[i]);

                // A failed read still adds an empty DeviceInfo, so index i of the device list
                // matches index i of the address list.
                if (devInfo == null)
                {
                    devInfo = new DeviceInfo();
                }
                devInfoList.Add(devInfo);
            }

            ProjectDataService.SetDeviceInfo(devInfoList);

            //ロギング用ソケット開く
            foreach (LoggingSocket logSock in loggingSocketList)
            {
                // The logging sockets are opened only after every device-info read has finished
                // over its own one-shot TCP connection.
                logSock.LoggingSocketOpen();
            }
        }

        /// <summary>
        /// ロギング実施
        /// </summary>
        /// <returns></returns>
        public static List<CommunicationInfo> LoggingSocketCommunication()
        {
            List<CommunicationInfo> ret = new List<CommunicationInfo>();
            CommunicationInfo comInfo = new CommunicationInfo();

            // Produces exactly one entry per logging socket, in order. LoggingSocketOpen is called
            // every cycle, and its result decides whether the socket is read. A false result gives
            // an entry with only isComError set. An empty socket list, such as before
            // PreStartCommunication, returns an empty list.
            for (int i = 0; i < loggingSocketList.Count; i++)
            {
                comInfo = new CommunicationInfo();
                //ロギングオープンしてない場合は１回Openを試す
                if (loggingSocketList[i].LoggingSocketOpen() == true)
                {
                    comInfo = ReadLoggingInfo(loggingSocketList[i]);
                }
                else
                {
                    comInfo.isComError = true;
                }
                ret.Add(comInfo);
            }

            return ret;
        }

        /// <summary>
        /// Closes every logging socket but keeps them in the list, so a later
        /// LoggingSocketCommunication call tries to open them again.
        /// </summary>
        public static void StopLoggingSocketCommunication()
        {
            foreach (LoggingSocket logSock in loggingSocketList)
            {
                logSock.LoggingSocketClose();
            }
        }


    }
}
