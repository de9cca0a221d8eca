/*
 * Drives communication with power supply devices through ReadWriteCommunication and hands the
 * results to ProjectDataService. Setting up one device goes through GetDeviceInfo, which fills the
 * shared BasicSettingInformation with device code, serial and MAC. Download then adds the network
 * values from the W_ properties and writes them to the device, and WaitConnection checks the
 * address Download stored. Logging builds the target list, primes the socket exchange, then lets a
 * DispatcherTimer call LoggingExcute every logging cycle until LoggingStop. All state is static
 * but is created in the constructor, so one instance must be constructed before any static member
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Power_Supply_Monitoring_Tool.Model.Communication;

namespace Power_Supply_Monitoring_Tool.Model
{
    public class CommunicationService
    {
        /// <summary>
        /// Created and wired to LoggingExcute in the constructor; LoggingStart sets its interval
        /// and starts it, and LoggingStop stops it.
        /// </summary>
        private static DispatcherTimer timer;
        /// <summary>
        /// Shared between GetDeviceInfo (device code, serial, MAC), Download (network fields) and
        /// WaitConnection (ipAddress), so what each call writes is still there for the next.
        /// </summary>
        private static BasicSettingInformation BSI;
        /// <summary>
        /// Set while a tick's exchange is in flight, so a tick that arrives meanwhile returns
        /// without starting a second exchange.
        /// </summary>
        private static bool flag_isLogging;


        /// <summary>
        /// Network values read by GetDeviceInfo and Download; every underscore is removed before
        /// use, so "10.0._1" is sent as "10.0.1".
        /// </summary>
        public static string W_ipAddress { get; set; }
        public static string W_ipAddress2 { get; set; }
        public static ConnectType W_type { get; set; }
        public static string W_subnet { get; set; }
        public static string W_defaultGW { get; set; }
        public static string W_productName { get; set; }


        /// <summary>
        /// Replaces the static timer, settings object and flag each time an instance is created.
        /// </summary>
        public CommunicationService()
        {
            timer = new DispatcherTimer();
            timer.Tick += LoggingExcute;
            BSI = new BasicSettingInformation();
            flag_isLogging = false;
        }


        public static bool AutoConnection()
        {
            return ReadWriteCommunication.StartAutoConnection();
        }

        /// <summary>
        /// Returns 0 when the device answered and CheckVersion accepted its major/minor version, 1
        /// when ReadDeviceInfo gave null, and 2 when the version was rejected; only the 0 path
        /// updates BSI and W_productName.
        /// </summary>
        public static int GetDeviceInfo()
        {
            int state = 1;
            DeviceInfo info = new DeviceInfo();
            info = ReadWriteCommunication.ReadDeviceInfo(W_ipAddress.Replace("_", ""));
            if (info == null)
            {
                state = 1;
            }
            else if (ProjectDataService.CheckVersion(info.majorVersion, info.minorVersion))
            {
                BSI.deviceCode = info.powerCode;
                BSI.serialNumber = info.serialNo.ToString();
                BSI.macAddress = info.macAddress;
                W_productName = ProjectDataService.GetProductsNameFromCode(BSI.deviceCode);
                state = 0;
            }
            else
            {
                state = 2;
            }

            return state;
        }

        /// <summary>
        /// Returns true only when WriteIPSetting succeeds. With isIPOnly true the project data is
        /// left alone; otherwise BSI is stored in the project, including the device code, serial
        /// and MAC kept from the last successful GetDeviceInfo.
        /// </summary>
        public static bool Download(bool isIPOnly)
        {
            bool flag = false;

            BSI.ipAddress = W_ipAddress.Replace("_", "");
            BSI.subnetmask = W_subnet.Replace("_", "");
            BSI.defaultGateway = W_defaultGW.Replace("_", "");
            BSI.connectType = W_type;
            if (!ReadWriteCommunication.WriteIPSetting(BSI))
            {
                flag = false;
            }
            else
            {
                if (!isIPOnly)
                {
                    ProjectDataService.SetDeviceBasicSettingData(BSI);
                }

                flag = true;
            }

            return flag;
        }

        public static bool Reset()
        {
            return ReadWriteCommunication.SendReset();
        }

        /// <summary>
        /// Checks the address stored by the last Download, not the current W_ipAddress.
        /// </summary>
        public static bool WaitConnection()
        {
            return ReadWriteCommunication.CheckConnection(BSI.ipAddress);
        }

        /// <summary>
        /// Returns true once the timer is started; both LoggingSocketCommunication calls run
        /// synchronously on the calling thread before the first tick.
        /// </summary>
        public static bool LoggingStart()
        {
            int interval;
            List<string> ipList = new List<string>();
            List<long> serialNoList = new List<long>();
            List<CommunicationInfo> info = new List<CommunicationInfo>();
            List<LoggingTargetInformation> ipinfo = new List<LoggingTargetInformation>();

            ProjectDataService.LoggingStart();

            //ロギング対象機器リスト生成
            foreach (LoggingTargetInformation item in ProjectDataService.GetIPAddressList())
            {
                ipList.Add(item.ipAddress);
                serialNoList.Add(item.serialNumber);
            }

            //IPアドレス等の情報を、切り替えの通信クラスに設定
            ReadWriteCommunication.PreStartCommunication(ipList);

            //前回ログ情報との切り替え用に、仮データを生成し、機器接続内容をクリアする
            ProjectDataService.LoggingStart2();

            
            //1回分の通信を実施する（結果は使用しない）
            ReadWriteCommunication.LoggingSocketCommunication();


            //再度、通信を実施し、２回分実施宅あとに出力する
            info.AddRange(ReadWriteCommunication.LoggingSocketCommunication());

            //棒グラフを生成するためのデータ構築
            ProjectDataService.SetLoggingData(info);

            //ログ実行
            interval = ProjectDataService.GetLoggingCycle();
            // The cycle is in whole seconds: a value of 5 gives a tick every 5 s.
            timer.Interval = new TimeSpan(0, 0, interval);
            timer.Start();

            return true;
        }

        /// <summary>
        /// A tick whose Task.Run is already running is not cancelled here; once it finishes, its
        /// data still goes to SetLoggingData.
        /// </summary>
        public static void LoggingStop()
        {
            ProjectDataService.LoggingStop();
            timer.Stop();
            ReadWriteCommunication.StopLoggingSocketCommunication();
        }

        /// <summary>
        /// The exchange runs on the thread pool so the dispatcher stays responsive, and the code
        /// after await resumes on the dispatcher thread, where SetLoggingData runs. Because the
        /// dispatcher keeps running during the await, further ticks can arrive, and they return at
        /// once while flag_isLogging is set.
        /// </summary>
        private async static void LoggingExcute(object sender, EventArgs e)
        {
            List<CommunicationInfo> commInfo = new List<CommunicationInfo>();

            if (!flag_isLogging)
            {
                flag_isLogging = true;

                await Task.Run(() =>
                    {
                        commInfo.AddRange(ReadWriteCommunication.LoggingSocketCommunication());
                    });

                ProjectDataService.SetLoggingData(commInfo);
                flag_isLogging = false;
            }
        }
    }


    /// <summary>
    /// Result of ReadDeviceInfo; every field starts at zero or empty, so an unfilled instance holds
    /// no nulls.
    /// </summary>
    public class DeviceInfo
    {
        public int powerCode { get; set; }
        public int majorVersion { get; set; }
        public int minorVersion { get; set; }
        public long serialNo { get; set; }
        public string macAddress { get; set; }

        public DeviceInfo()
        {
            this.powerCode = 0;
            this.majorVersion = 0;
            this.minorVersion = 0;
            this.serialNo = 0;
            this.macAddress = "";
        }
    }
    /// <summary>
    /// One device's result from LoggingSocketCommunication, handed as a list to
    /// ProjectDataService.SetLoggingData; the constructor starts every flag false and every number
    /// at zero.
    /// </summary>
    public class CommunicationInfo
    {
        /// <summary>
        /// true: SerialNo不一致エラー(Reserve2==1) false: 問題なし
        /// </summary>
        public bool isSerialNoMatch { get; set; }
        /// <summary>
        /// true: 通信エラー false: 問題なし
        /// </summary>
        public bool isComError { get; set; }
        /// <summary>
        /// 0: 正常 1: 出力注意 2: 出力停止 3: Power_ok出力監視異常 4: Power_OK入力監視異常
        /// </summary>
        public int powerStatus { get; set; }
        /// <summary>
        /// true: 残寿命算出無効（Status1=ｂｉｔ４）false:残寿命算出異常でない
        /// </summary>
        public bool isCalcRemainingLifeDisable { get; set; }
        /// <summary>
        /// true: 状態３ｂｉｔ４=1（電流測定異常） false: 問題なし
        /// </summary>
        public bool isCurrentMeasurementError { get; set; }
        /// <summary>
        /// true: 状態３ｂｉｔ５=1（電圧測定異常） false: 問題なし
        /// </summary>
        public bool isVoltageMeasurementError { get; set; }
        /// <summary>
        /// true: 状態３ｂｉｔ３=1（過加熱異常） false: 問題なし
        /// </summary>
        public bool isOverHeatingError { get; set; }
        /// <summary>
        /// 出力電圧（小数点１桁：デバイスからは小数点２桁）
        /// </summary>
        public int voltage { get; set; }
        /// <summary>
        /// 出力電流（小数点２桁）
        /// </summary>
        public int current { get; set; }
        /// <summary>
        /// 前回呼び出し以降のピーク電流最大値（小数点２桁）
        /// </summary>
        public int peakholdCurrent { get; set; }
        /// <summary>
        /// 0.1[h]単位。電源故障相当率100%以上で0.0を下回ることが有る
        /// </summary>
        public int remainingLifeTime { get; set; }
        /// <summary>
        /// 寿命残量をRED／YELLOW／GREENで表示するために使用 →　始業点検情報リスト一覧　にて用いる
        /// </summary>
        public int remainingLifeRatio { get; set; }
        /// <summary>
        /// 積算動作時間
        /// </summary>
        public long integrationOperationTime { get; set; }
        /// <summary>
        /// 連続動作時間
        /// </summary>
        public long continuingOperationTime { get; set; }
        /// <summary>
        /// 本体の温度
        /// </summary>
        public int internalTemperature { get; set; }

        public CommunicationInfo()
        {
            isSerialNoMatch = false;
            isComError = false;
            powerStatus = 0;
            isCalcRemainingLifeDisable = false;
            isCurrentMeasurementError = false;
            isVoltageMeasurementError = false;
            isOverHeatingError = false;
            voltage = 0;
            current = 0;
            peakholdCurrent = 0;
            remainingLifeTime = 0;
            remainingLifeRatio = 0;
            integrationOperationTime = 0;
            continuingOperationTime = 0;
            internalTemperature = 0;
        }
    }

    /// <summary>
    /// Settings record shared through CommunicationService.BSI: GetDeviceInfo fills the identity
    /// fields, and Download fills the network fields and connection type before writing it to the
    /// device.
    /// </summary>
    public class BasicSettingInformation
    {
        public int deviceCode { get; set; }
        public string serialNumber { get; set; }
        public string macAddress { get; set; }
        public string ipAddress { get; set; }
        public string subnetmask { get; set; }
        public string defaultGateway { get; set; }
        public ConnectType connectType { get; set; }
    }
}
