/*
 * Holds one power supply's saved settings and its latest monitoring readings, and turns raw
 * response values into display text and per-item error flags. DeviceInformation carries five
 * parallel slots per device (valiable, threshold, isError), indexed 0 to 4 by monitored item.
 * SetLoggingData fills the display strings from a raw response. CompareThresholdData then reads
 * those strings with the thresholds and measurement-fault flags to set isError and build the text
 * to show. ValiableClear empties readings and flags but keeps settings and thresholds, while
 * InitializeDeviceData discards the whole DeviceInformation, thresholds included.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Power_Supply_Monitoring_Tool.Model.ProjectData
{
    /// <summary>
    /// 機器プロジェクトデータ
    /// </summary>
    [Serializable]
    class Device
    {
        /// <summary>
        /// 登録済みフラグ
        /// </summary>
        public bool used;

        /// <summary>
        /// Marked serializable because a Device, and with it this object, is part of the
        /// serializable Project graph that holds all eighteen devices.
        /// </summary>
        [Serializable]
        public class DeviceInformation
        {
            /// <summary>
            /// 機器の名前
            /// </summary>
            public string name { get; set; }

            /// <summary>
            /// 機器のタイプ
            /// </summary>
            public DeviceType type { get; set; }

            /// <summary>
            /// 機種の名前
            /// </summary>
            public string productsName { get; set; }

            /// <summary>
            /// 機番
            /// </summary>
            public string serialNumber { get; set; }

            /// <summary>
            /// MACアドレス
            /// </summary>
            public string macAddress { get; set; }

            /// <summary>
            /// IPアドレス
            /// </summary>
            public string ipAddress { get; set; }

            /// <summary>
            /// サブネット
            /// </summary>
            public string subnetmask { get; set; }

            /// <summary>
            /// デフォルトゲートウェイ
            /// </summary>
            public string defaultGateway { get; set; }

            /// <summary>
            /// 接続形態
            /// </summary>
            public ConnectType connectType { get; set; }

            /// <summary>
            /// 監視データ
            /// </summary>
            public List<string> valiable { get; set; }

            /// <summary>
            /// 閾値
            /// </summary>
            public List<string> threshold { get; set; }

            /// <summary>
            /// エラーフラグ
            /// </summary>
            public List<bool> isError { get; set; }

            /// <summary>
            /// 通信エラーフラグ
            /// </summary>
            public bool isCommunicationError { get; set; }

            /// <summary>
            /// 機番エラーフラグ
            /// </summary>
            public bool isSerialNumberError { get; set; }

            /// <summary>
            /// 入力電源操作状態
            /// </summary>
            public int powerStatus { get; set; }

            /// <summary>
            /// 電流測定異常
            /// </summary>
            public bool isCurrentMeasurementError { get; set; }

            /// <summary>
            /// 電圧測定異常
            /// </summary>
            public bool isVoltageMeasurementError { get; set; }

            /// <summary>
            /// 過昇温異常
            /// </summary>
            public bool isOverHeatingError { get; set; }

            /// <summary>
            /// 寿命計算不可異常
            /// </summary>
            public bool isCalcRemainingLifeDisable { get; set; }

            /// <summary>
            /// Sets the defaults of an unregistered device; Project treats an ipAddress that is
            /// empty or equal to DefaultDispIp as a device with no address, so these defaults keep
            /// it out of logging and make the tree show it as NoDevice.
            /// </summary>
            public DeviceInformation()
            {
                // Project.InitializeProjectData appends the device number (1 to 18) to this reset
                // name, so it relies on the name starting from this default.
                name = Properties.Resources.PowerSupplyDefaultName;

                type = DeviceType.X01_09024A;
                productsName = Properties.Resources.DefaultType;
                serialNumber = Properties.Resources.DefaultType;
                macAddress = Properties.Resources.DefaultType;

                ipAddress = Properties.Resources.DefaultDispIp;
                subnetmask = Properties.Resources.DefaultDispIp;
                defaultGateway = Properties.Resources.DefaultDispIp;

                connectType = ConnectType.Bootp;


                // Each list gets exactly five entries, one per monitored item; the loops here and
                // in Project index them 0 to 4 without checking Count, so the length must stay
                // five.
                List<string> valList = new List<string>();
                List<string> threList = new List<string>();
                List<bool> isErrList = new List<bool>();
                for (int i = 0; i < 5; i++)
                {
                    // An empty string means no reading or no threshold: CompareThresholdData skips
                    // empty values and treats an empty threshold as not set.
                    valList.Add("");
                    threList.Add("");
                    isErrList.Add(false);
                }
                valiable = valList;
                threshold = threList;
                isError = isErrList;

                isCommunicationError = false;
                isSerialNumberError = false;

                // Zero is also the value ValiableClear restores.
                powerStatus = 0;

                isCurrentMeasurementError = false;
                isVoltageMeasurementError = false;
                isOverHeatingError = false;
                isCalcRemainingLifeDisable = false;
            }
        }

        /// <summary>
        /// 機器情報
        /// </summary>
        public DeviceInformation data;


        public Device()
        {
            // A new device is unregistered until Project.AddDeviceAtGroup marks it used;
            // Project.FindNotUseDevice picks the lowest-numbered device still false here.
            used = false;

            data = new DeviceInformation();
        }

        /// <summary>
        /// 削除機能用の再初期化処理
        /// </summary>
        public void InitializeDeviceData()
        {
            // Unlike ValiableClear, this replaces DeviceInformation entirely, so name, addresses
            // and thresholds return to defaults along with the readings; anything still holding
            // the old object keeps its old values.
            used = false;

            data = new DeviceInformation();
        }

        /// <summary>
        /// 計測データの算出処理
        /// </summary>
        /// <param name="value">応答データ</param>
        public void SetLoggingData(List<Int64> value)
        {
            // When isCommunicationError is set, value is not read and every slot becomes empty;
            // otherwise value needs at least five entries, index 0 to 4 matching the monitored
            // items.
            for (int i = 0; i < 5; i++)
            {
                if (data.isCommunicationError)
                {
                    data.valiable[i] = "";
                }
                else
                {
                    // Raw values are in tenths: 1234 becomes 123.4.
                    double ans = ((double)value[i] / 10);

                    // Slot 4 is divided by a further 100, so by 1000 overall: 12345 becomes 12.345
                    // and is shown as 12.3.
                    if(i == 4) ans = ans / 100;

                    data.valiable[i] = ans.ToString("F1");
                }
            }
        }

        /// <summary>
        /// 閾値判定処理
        /// </summary>
        /// <param name="rated"></param>
        /// <returns></returns>
        public List<string> CompareThresholdData(double rated)
        {
            // The returned list starts as a copy of the display strings, and only slots with a
            // measurement fault get ERR or HOT instead; data.valiable itself is not changed.
            List < string > returnedData = new List<string>();

            for (int i = 0; i < 5; i++)
            {
                returnedData.Add(data.valiable[i]);
                // All flags are cleared first, so after a communication error every flag stays
                // false and the values come back as they are.
                data.isError[i] = false;
            }

            /// エラーが検出された場合の閾値判定処理を実施しない
            if (!data.isCommunicationError)
            {
                // Slots with an empty value are skipped and keep isError false; value and
                // threshold are both multiplied by 10 and truncated to int, so comparisons work in
                // tenths (12.3 becomes 123).
                for (int i = 0; i < 5; i++)
                {
                    /// 監視項目の値が格納されているか
                    if (data.valiable[i] != "")
                    {
                        /// 取得した監視項目の値
                        int val = (int)(Convert.ToDouble(data.valiable[i]) * 10);

                        /// 閾値に文字があるかどうか
                        bool IsDefaultThreshold = true;
                        /// 閾値
                        int threshold = 0;

                        if (data.threshold[i] != "")
                        {
                            IsDefaultThreshold = false;
                            threshold = (int)(Convert.ToDouble(data.threshold[i]) * 10);
                        }

                        switch (i)
                        {
                            // Slot 0 is a lower limit: a reading below a set threshold is flagged,
                            // with no threshold nothing is flagged, and the voltage fault flags it
                            // and shows ERR instead.
                            case 0:
                                /// 電圧測定異常が検出された場合
                                if (data.isVoltageMeasurementError)
                                {
                                    returnedData[i] = "ERR";
                                    data.isError[i] = true;
                                }
                                else
                                {
                                    /// 閾値が入力されていて、取得した監視項目の値 < 閾値の場合
                                    if (!IsDefaultThreshold && val < threshold)
                                    {
                                        data.isError[i] = true;
                                    }
                                }
                                break;

                            // Slots 1 and 2 are upper limits tied to the current fault; with no
                            // threshold, rated is used, so for rated 5.0 the limit is 50 and a
                            // value of 5.1 (51) is flagged while 5.0 (50) is not.
                            case 1:
                            case 2:

                                /// 電流測定異常が検出された場合
                                if (data.isCurrentMeasurementError)
                                {
                                    returnedData[i] = "ERR";
                                    data.isError[i] = true;
                                }
                                else
                                {
                                    /// 閾値に数値が入っているか否か
                                    if (IsDefaultThreshold)
                                    {
                                        /// Rated の値を代入
                                        threshold = (int)(rated * 10);
                                    }

                                    /// 取得した監視項目の値 > 閾値の場合
                                    if (val > threshold)
                                    {
                                        data.isError[i] = true;
                                    }
                                }                                
                                break;

                            // Slot 3 is a lower limit; the remaining-life fault is tested first,
                            // so when both faults are set the text is ERR, not HOT.
                            case 3:

                                /// 寿命計算不可異常が検出された場合
                                if (data.isCalcRemainingLifeDisable)
                                {
                                    returnedData[i] = "ERR";
                                    data.isError[i] = true;
                                }
                                /// 過昇温異常が検出された場合
                                else if (data.isOverHeatingError)
                                {
                                    returnedData[i] = "HOT";
                                    data.isError[i] = true;
                                }
                                else
                                {
                                    /// 閾値が入力されていて、取得した監視項目の値 < 閾値の場合
                                    if (!IsDefaultThreshold && val < threshold)
                                    {
                                        data.isError[i] = true;
                                    }
                                }
                                break;

                            // Slot 4 is an upper limit with no fault flag and no fallback to
                            // rated, so without a threshold it is never flagged.
                            case 4:
                                /// 閾値が入力されていて、取得した監視項目の値 > 閾値の場合
                                if (!IsDefaultThreshold && val > threshold)
                                {
                                    data.isError[i] = true;
                                }
                                break;


                            default:
                                break;
                        }
                    }
                }
            }

            return returnedData;
        }

        /// <summary>
        /// ログデータをクリアする
        /// </summary>
        public void ValiableClear()
        {
            // Clears only readings and status flags; name, addresses, connection settings and
            // thresholds are kept, so the device stays configured.
            for (int i = 0; i < 5; i++)
            {
                data.valiable[i] = "";
                data.isError[i] = false;
            }

            /// 通信エラーフラグ
            data.isCommunicationError = false;

            /// 機番エラーフラグ
            data.isSerialNumberError = false;

            /// 入力電源操作状態
            data.powerStatus = 0;

            /// 電流測定異常フラグ
            data.isCurrentMeasurementError = false;

            /// 電圧測定異常フラグ
            data.isVoltageMeasurementError = false;

            /// 過昇温異常フラグ
            data.isOverHeatingError = false;

            /// 寿命計算不可異常フラグ
            data.isCalcRemainingLifeDisable = false;
        }
    }
}
