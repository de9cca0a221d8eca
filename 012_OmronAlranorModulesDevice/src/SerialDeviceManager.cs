/*
 * Aggregates USB serial adapters from the fixed Managers list into one device view. GetDevices
 * asks each manager for its devices in the given scope and merges them, returning null rather than
 * an empty array when none are found; GetDevice, GetDeviceStatus and GetDeviceStatusWithRepair all
 * build on it. The status methods map each device's hardware key to whether it is enabled, and the
 * repair variant first disables devices that are marked enabled but not connected. ToName maps a
 * hardware key back to a manager's display name by its vendor and product ids, and Enable and
 * Disable forward straight to DeviceManager.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Omron.Alranor.Modules.Device
{
    #region クラス-本体
    /// <summary>
    /// USB Serial Adapterのデバイス管理を行います。
    /// </summary>
    public static class SerialDeviceManager
    {
        #region 固定値
        //
        // シリアル変換アダプタ プロダクト一覧
        //
        private static readonly IUsbDeviceManager[] Managers =
                                             {
                                                new  UsbAbstractControlManager(),
                                             };
        #endregion

        #region 公開メソッド
        /// <summary>
        /// USB Serial Adapterのデバイス状態を取得します。
        /// </summary>
        /// <returns>デバイス状態</returns>
        public static Dictionary<string, bool> GetDeviceStatus()
        {
            Dictionary<string, bool> devStatus = new Dictionary<string, bool>();

            // Scope.CurrentModel is fixed here, so both status methods report only that scope.
            IUsbDevice[] deviceList = SerialDeviceManager.GetDevices(Scope.CurrentModel);
            if (deviceList != null)
            {
                foreach (IUsbDevice dev in deviceList)
                {
                    // Dictionary.Add throws ArgumentException if two devices share a HardwareKey.
                    devStatus.Add(dev.HardwareKey, dev.DeviceStatus == DeviceState.Enable);
                }
            }

            return devStatus;
        }

        /// <summary>
        /// USB Serial Adapterのデバイス状態を取得し、DMから切断されていれば切断状態に修復します。
        /// </summary>
        /// <returns>デバイス状態</returns>
        public static Dictionary<string, bool> GetDeviceStatusWithRepair()
        {
            Dictionary<string, bool> devStatus = new Dictionary<string, bool>();

            IUsbDevice[] deviceList = SerialDeviceManager.GetDevices(Scope.CurrentModel);
            if (deviceList != null)
            {
                foreach (IUsbDevice dev in deviceList)
                {
                    // An enabled device that is no longer connected is switched to Disable before
                    // its entry is recorded, so the entry reads false if the setter takes effect.
                    if (dev.DeviceStatus == DeviceState.Enable && !dev.IsConnected)
                    {
                        dev.DeviceStatus = DeviceState.Disable;
                    }

                    devStatus.Add(dev.HardwareKey, dev.DeviceStatus == DeviceState.Enable);
                }
            }

            return devStatus;
        }

        /// <summary>
        /// ハードウェアキーから、ユーザー向けのデバイス名を取得します。
        /// </summary>
        /// <param name="hardwareKey">ハードウェアキー</param>
        /// <returns>ユーザー向けのデバイス名</returns>
        public static string ToName(string hardwareKey)
        {
            foreach (var man in Managers)
            {
                foreach (string pid in man.Pid)
                {
                    // For the one shown manager this builds keys such as VID_0590&PID_00AA; the
                    // match below is a case-sensitive substring test, and hardwareKey must not be
                    // null.
                    string key = man.Vid.ToUpperInvariant() + "&" + pid.ToUpperInvariant();

                    // VidPid情報を全て大文字で比較
                    if (hardwareKey.Contains(key))
                    {
                        return man.Name;
                    }
                }
            }

            // Null means no manager's vendor and product pair occurs in the key.
            return null;
        }

        /// <summary>
        /// 指定したデバイスを返します。
        /// </summary>
        public static IUsbDevice GetDevice(string hardwareKey, Scope scope)
        {
            IUsbDevice[] list = GetDevices(scope);
            if (list == null)
            {
                return null; //デバイスが取得できなかった場合
            }
            // Exact, case-sensitive key match; null when no device has that key.
            return list.FirstOrDefault(dev => dev.HardwareKey == hardwareKey);
        }

        /// <summary>
        /// 指定した役割のデバイスを返します。
        /// </summary>
        public static IUsbDevice[] GetDevices(Scope scope)
        {
            ArrayList devList = new ArrayList();

            foreach (var man in Managers)
            {   // 指定したマネージャーのデバイスリストを取得
                IUsbDevice[] list = man.GetDevices(scope);
                if (list != null)
                {
                    devList.AddRange(list);
                }
            }

            // Callers test for null, not for an empty array; the typed ToArray turns the merged
            // ArrayList into an IUsbDevice array.
            return devList.Count == 0 ? null : (IUsbDevice[])devList.ToArray(typeof(IUsbDevice));
        }

        /// <summary>
        /// デバイスを有効化します。
        /// </summary>
        public static bool Enable(IDevice dev)
        {
            return DeviceManager.Enable(dev);
        }

        /// <summary>
        /// デバイスを無効化します。
        /// </summary>
        public static bool Disable(IDevice dev)
        {
            return DeviceManager.Disable(dev);
        }
        #endregion
    }
    #endregion
}
