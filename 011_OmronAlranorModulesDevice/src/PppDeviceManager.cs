/*
 * Collects USB devices from a fixed set of IUsbDeviceManager instances and exposes them as one
 * flat list keyed by each device's HardwareKey. GetDevices merges every manager's result for a
 * scope, and the status and lookup methods build on it. An empty scan therefore shows up as null
 * from GetDevices and GetDevice, but as an empty dictionary from both status methods. ToName needs
 * no scan: it matches a key against the vendor and product IDs the managers declare.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Omron.Alranor.Modules.Device
{
    /// <summary>
    /// デバイス管理マネージャ
    /// </summary>
    public static class PppDeviceManager
    {
        /// <summary>
        /// マネージャの含有配列
        /// </summary>
        readonly static IUsbDeviceManager[] Managers = new IUsbDeviceManager[]
                        {  
                            new UsbDirectLineManager() 
                        };
    
        #region パブリック静的メソッド
         
        /// <summary>
        /// すべてのデバイスの状態情報を取得する
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, bool> GetDeviceStatus()
        {
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            IUsbDevice[] devs = GetDevices(Scope.AllHardware);
            if (devs != null)
            {
                foreach (IUsbDevice dev in devs)
                {
                    // Maps each key to true only for DeviceState.Ok; Add throws ArgumentException
                    // if two devices report the same HardwareKey.
                    result.Add(dev.HardwareKey, dev.DeviceStatus == DeviceState.Ok);
                }
            }
            return result;
        }

        /// <summary>
        /// すべてのデバイスの状態情報を取得する(status変更あり版)
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, bool> GetDeviceStatusWithRepair()
        {
            Dictionary<string, bool> result = new Dictionary<string, bool>();
            IUsbDevice[] devs = GetDevices(Scope.AllHardware);
            if (devs != null)
            {
                foreach (IUsbDevice dev in devs)
                {
                    // A device still marked Ok but no longer connected is demoted to OffLine, so
                    // unlike GetDeviceStatus this variant writes state back to the device.
                    if (dev.DeviceStatus == DeviceState.Ok && !dev.IsConnected)
                    {
                        dev.DeviceStatus = DeviceState.OffLine;
                    }
                    // Status is read again after the possible write, so the map holds whatever the
                    // setter left in place.
                    result.Add(dev.HardwareKey, dev.DeviceStatus == DeviceState.Ok);
                }
            }

            return result;
        }

        /// <summary>
        /// ﾊｰﾄﾞｳｪｱｷｰの名称を取得する
        /// </summary>
        /// <param name="hardwareKey">ﾊｰﾄﾞｳｪｱｷｰ</param>
        /// <returns></returns>
        public static string ToName(string hardwareKey)
        {
            foreach (IUsbDeviceManager manager in Managers)
            {
                foreach (string pid in manager.Pid)
                {
                    // Builds an upper-cased vendor&product fragment, e.g. "Vid_0590" and
                    // "Pid_0088" give "VID_0590&PID_0088"; Contains is a case-sensitive substring
                    // test, so hardwareKey must carry the upper-case form, and a null hardwareKey
                    // throws.
                    string key = manager.Vid.ToUpperInvariant() + "&" + pid.ToUpperInvariant();

                    if (hardwareKey.Contains(key))
                    {
                        return manager.Name;
                    }
                }
            }
            // Null when no manager's vendor/product pair appears in the key.
            return null;
        }
        
        /// <summary>
        /// デバイスを取得します
        /// </summary>
        /// <param name="hardwareKey">ﾊｰﾄﾞｳｪｱｷｰ</param>
        /// <returns>デバイス</returns>
        public static IUsbDevice GetDevice(string hardwareKey, Scope scope)
        {
            //情報を全て取得する
            IUsbDevice[] devs = GetDevices(scope);
            if (devs == null)
            {
                return null;
            }

            // Unlike ToName, this needs an exact, case-sensitive match on the whole HardwareKey;
            // the first match wins.
            return devs.FirstOrDefault(dev => dev.HardwareKey == hardwareKey);
        }

        /// <summary>
        /// デバイスを取得します (GetDeviceStatus と同じ範囲)
        /// </summary>
        public static IUsbDevice GetDevice(string hardwareKey)
        {
            return GetDevice(hardwareKey, Scope.AllHardware);
        }

        /// <summary>
        /// デバイスを取得します
        /// </summary>
        /// <returns>デバイスリスト</returns>
        public static IUsbDevice[] GetDevices(Scope scope)
        {
            ArrayList array = new ArrayList();

            // Managers that report null are dropped before merging, so one manager finding nothing
            // does not hide the others' devices.
            IEnumerable<IUsbDevice[]> usbDevices = Managers.Select(manager => manager.GetDevices(scope))
                                                            .Where(devs => (devs != null));

            foreach (IUsbDevice[] devs in usbDevices)
            {
                array.AddRange(devs);
            }

            // An empty result is reported as null, never as an empty array, which is why the
            // callers in this class check for null.
            if (array.Count == 0)
            {
                return null;
            }
            else
            {
                return (IUsbDevice[])array.ToArray(typeof(IUsbDevice));
            }
        }

        /// <summary>
        /// デバイスを有効化する
        /// </summary>
        /// <param name="dev">IDevice</param>
        /// <returns>成功可否</returns>
        public static bool Enable(IDevice dev)
        {
            return DeviceManager.Enable(dev);
        }

        /// <summary>
        /// デバイスを無効化する
        /// </summary>
        /// <param name="dev">IDevice</param>
        /// <returns>成功可否</returns>
        public static bool Disable(IDevice dev)
        {
            return DeviceManager.Disable(dev);
        }
        #endregion
    }
}
